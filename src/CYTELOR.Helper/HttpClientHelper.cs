/*
 * Sends blocking HTTP requests through one shared HttpClient and returns the response body as a
 * byte array. Each public Execute method builds the HttpContent for its kind of body (none,
 * stream, string, byte array, url-encoded form or multipart form). It then passes that content
 * with the method, url and headers to the private ExecuteRead, which sends, awaits off the
 * caller's context and reads the body, and blocks on Result. The Uri overloads only convert to
 * AbsoluteUri. The nested form classes collect fields by key until BuildHttpContent turns them
 * into content at send time.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading.Tasks;

namespace CYTELOR.Helper
{
    /// <summary>
    /// HttpClient通讯帮助类
    /// </summary>
    public class HttpClientHelper
    {
        #region 静态访问

        /// <summary>
        /// 该类的单例
        /// </summary>
        public static HttpClientHelper Instance;

        #endregion

        #region 常量声明区

        /// <summary>
        /// These static fields are assigned only in the static constructor, which runs before
        /// Instance exists, so every instance method sees them set.
        /// </summary>
        private static readonly string _paramMark;
        private static readonly string _paramJoin;
        private static readonly string _paramAssignment;
        private static readonly string _stringMediaType;
        /// <summary>
        /// Holds the timeout in milliseconds. It is applied once to the shared client and, because
        /// the body is buffered by SendAsync, covers both the send and the body read of every
        /// request.
        /// </summary>
        private static readonly int _defaultTimeout;
        /// <summary>
        /// Holds the buffer size in bytes used for StreamContent when the caller supplies none.
        /// </summary>
        private static readonly int _defaultBufferSize;
        private static readonly Encoding _defaultEncoding;
        /// <summary>
        /// HttpClient实例
        /// </summary>
        private static readonly HttpClient _httpClientInstance;

        /// <summary>
        /// 类构造函数
        /// </summary>
        static HttpClientHelper()
        {
            _paramMark = "?";
            _paramJoin = "&";
            _paramAssignment = "=";
            _stringMediaType = "text/plain";
            _defaultTimeout = 180000;//设置最长3分钟超时
            _defaultBufferSize = 8192;
            _defaultEncoding = Encoding.UTF8;
            // One client is reused by every call. Its Timeout must be set here, because HttpClient
            // rejects changes to it once the first request has been sent.
            _httpClientInstance = new HttpClient { Timeout = TimeSpan.FromMilliseconds(_defaultTimeout) };
            // Instance is created last, after the shared client it relies on is ready, and the
            // private constructor keeps it the only instance.
            Instance = new HttpClientHelper();
        }
        /// <summary>
        /// 内部构造函数
        /// </summary>
        private HttpClientHelper()
        {
        }

        #endregion

        #region 公私组件

        /// <summary>
        /// HttpClient url表单值类
        /// </summary>
        public class HttpClientFormUrlEncodedContent
        {
            /// <summary>
            /// 表单键值对
            /// </summary>
            public Dictionary<string, string> NameValueCollection { get { return _nameValueCollection; } }
            /// <summary>
            /// Keys are unique, so a name added twice keeps only its latest value.
            /// </summary>
            private Dictionary<string, string> _nameValueCollection = null;

            /// <summary>
            /// 类构造函数
            /// </summary>
            public HttpClientFormUrlEncodedContent()
            {
                _nameValueCollection = new Dictionary<string, string>();
            }

            /// <summary>
            /// 构造HttpClient
            /// </summary>
            /// <param name="httpContent"></param>
            public void BuildHttpContent(out HttpContent httpContent)
            {
                // FormUrlEncodedContent encodes the pairs as application/x-www-form-urlencoded in
                // dictionary order. For example, a → "1" and b → "x y" give "a=1&b=x+y".
                httpContent = new FormUrlEncodedContent(_nameValueCollection);
            }

            /// <summary>
            /// 添加键值对
            /// </summary>
            /// <param name="name"></param>
            /// <param name="value"></param>
            public void AddNameValuePairContent(string name, string value)
            {
                //参数检查
                if (!string.IsNullOrEmpty(name) && _nameValueCollection != null)
                {
                    //已存在的值覆盖
                    if (_nameValueCollection.ContainsKey(name))
                    {
                        // A repeated name replaces its earlier value. Null or empty names are
                        // dropped silently by the check above.
                        _nameValueCollection[name] = value;
                    }
                    //不存在的则增加
                    else
                    {
                        _nameValueCollection.Add(name, value);
                    }
                }
            }
        }

        /// <summary>
        /// HttpClient MultipartFormData值类
        /// </summary>
        public class HttpClientMultipartFormDataContent
        {
            /// <summary>
            /// 文件键值对
            /// </summary>
            public class FormFileField
            {
                /// <summary>
                /// 文件信息值
                /// </summary>
                public FileInfo FileInfo { get { return _fileInfo; } }
                private FileInfo _fileInfo = null;

                /// <summary>
                /// 类构造函数
                /// </summary>
                /// <param name="fileInfo">文件信息</param>
                public FormFileField(FileInfo fileInfo)
                {
                    // Only the FileInfo is recorded here. Its bytes are read in BuildHttpContent,
                    // so the file must exist when the content is built, not when it is added.
                    _fileInfo = fileInfo;
                }
            }

            /// <summary>
            /// 文本键值对
            /// </summary>
            public class FormStringField
            {
                /// <summary>
                /// 文本内容值
                /// </summary>
                public string Content { get { return _content; } }
                private string _content = null;

                /// <summary>
                /// 文本内容类型值
                /// </summary>
                public string MediaType { get { return _mediaType; } }
                private string _mediaType = null;

                /// <summary>
                /// 编码值
                /// </summary>
                public Encoding Encoding { get { return _encoding; } }
                private Encoding _encoding = null;

                /// <summary>
                /// 类构造函数
                /// </summary>
                /// <param name="content">文本内容</param>
                /// <param name="encoding">文本编码集</param>
                /// <param name="mediaType">文本内容类型值</param>
                public FormStringField(string content, string mediaType, Encoding encoding)
                {
                    // Values are stored as given. AddString substitutes an empty string for null
                    // content, because StringContent rejects null.
                    _content = content;
                    _encoding = encoding;
                    _mediaType = mediaType;
                }
            }

            /// <summary>
            /// 文件流键值对
            /// </summary>
            public class FormFileBytesField
            {
                /// <summary>
                /// 文件名
                /// </summary>
                public string FileName { get { return _fileName; } }
                private string _fileName = null;

                /// <summary>
                /// 文件内容
                /// </summary>
                public byte[] BytesArray { get { return _bytesArray; } }
                private byte[] _bytesArray = null;

                /// <summary>
                /// 类构造函数
                /// </summary>
                /// <param name="fileName">文件名</param>
                /// <param name="bytesArray">文件内容</param>
                public FormFileBytesField(string fileName, byte[] bytesArray)
                {
                    // The array is kept by reference, so changes made to it before
                    // BuildHttpContent appear in the body that is sent.
                    _fileName = fileName;
                    _bytesArray = bytesArray;
                }
            }

            /// <summary>
            /// 文件键值对集
            /// </summary>
            public Dictionary<string, FormFileField> FileFieldCollection { get { return _fileFieldCollection; } }
            private Dictionary<string, FormFileField> _fileFieldCollection = null;

            /// <summary>
            /// 文本键值对集
            /// </summary>
            public Dictionary<string, FormStringField> StringFieldCollection { get { return _stringFieldCollection; } }
            private Dictionary<string, FormStringField> _stringFieldCollection = null;

            /// <summary>
            /// 文件流键值对集
            /// </summary>
            public Dictionary<string, FormFileBytesField> FileBytesFieldCollection { get { return _fileBytesFieldCollection; } }
            private Dictionary<string, FormFileBytesField> _fileBytesFieldCollection = null;

            /// <summary>
            /// 类构造函数
            /// </summary>
            public HttpClientMultipartFormDataContent()
            {
                // Each kind of field has its own dictionary, so one key can appear once per kind
                // and then produce several parts with that name.
                _fileFieldCollection = new Dictionary<string, FormFileField>();
                _stringFieldCollection = new Dictionary<string, FormStringField>();
                _fileBytesFieldCollection = new Dictionary<string, FormFileBytesField>();
            }

            /// <summary>
            /// 构造HttContent
            /// </summary>
            /// <param name="httpContent"></param>
            public void BuildHttpContent(out HttpContent httpContent)
            {
                // The content is handed to the out parameter first and filled afterwards. Parts
                // appear in this order: file fields, then byte fields, then string fields, each in
                // dictionary order.
                var multipartFormDataContent = new MultipartFormDataContent();
                httpContent = multipartFormDataContent;
                // 组装文件字段
                if (_fileFieldCollection != null)
                {
                    foreach (var key in _fileFieldCollection.Keys)
                    {
                        //构建文件流字段Stream
                        var fileInfo = _fileFieldCollection[key].FileInfo;
                        var fileName = fileInfo.Name;
                        // File.ReadAllBytes loads the whole file into memory and throws if the
                        // file has disappeared since AddFile. A null FileInfo already throws one
                        // line earlier at fileInfo.Name.
                        var bytesArray = File.ReadAllBytes(fileInfo.FullName);
                        var fileContent = new ByteArrayContent(bytesArray);
                        // The three-argument Add sets a form-data disposition with both a name and
                        // a filename, which marks the part as a file upload.
                        multipartFormDataContent.Add(fileContent, key, fileName);
                    }
                }

                // 组装文件字段(bytes数组)
                if (_fileBytesFieldCollection != null)
                {
                    foreach (var key in _fileBytesFieldCollection.Keys)
                    {
                        //构建文件流字段Stream
                        var fileName = _fileBytesFieldCollection[key].FileName;
                        var bytesArray = _fileBytesFieldCollection[key].BytesArray;
                        var fileContent = new ByteArrayContent(bytesArray);
                        // A null byte array makes ByteArrayContent throw ArgumentNullException
                        // when the content is built.
                        multipartFormDataContent.Add(fileContent, key, fileName);
                    }
                }

                // 组装文本字段
                if (_stringFieldCollection != null)
                {
                    foreach (var key in _stringFieldCollection.Keys)
                    {
                        var stringField = _stringFieldCollection[key];
                        var content = stringField.Content;
                        var mediaType = stringField.MediaType;
                        var encoding = stringField.Encoding;
                        // Inside StringContent, a null encoding falls back to UTF-8 and a null
                        // media type to text/plain.
                        var stringContent = new StringContent(content, encoding, mediaType);
                        // The two-argument Add gives the part a name but no filename, so the
                        // server sees it as an ordinary field.
                        multipartFormDataContent.Add(stringContent, key);
                    }
                }
            }

            /// <summary>
            /// 添加文件
            /// </summary>
            /// <param name="key"></param>
            /// <param name="content"></param>
            public void AddFile(string key, FileInfo content)
            {
                //参数检查
                if (!string.IsNullOrEmpty(key) && _fileFieldCollection != null)
                {
                    //已存在的值覆盖
                    if (_fileFieldCollection.ContainsKey(key))
                    {
                        // A later call with the same key replaces the earlier file. Empty keys are
                        // dropped without error.
                        _fileFieldCollection[key] = new FormFileField(content);
                    }
                    //不存在的则增加
                    else
                    {
                        _fileFieldCollection.Add(key, new FormFileField(content));
                    }
                }
            }

            /// <summary>
            /// 添加文件
            /// </summary>
            /// <param name="key">文件字段KEY</param>
            /// <param name="fileName">文件名</param>
            /// <param name="fileContent">文件内容</param>
            public void AddFileBytes(string key, string fileName, byte[] fileContent)
            {
                //参数检查
                if (!string.IsNullOrEmpty(key) && _fileBytesFieldCollection != null)
                {
                    //已存在的值覆盖
                    if (_fileBytesFieldCollection.ContainsKey(key))
                    {
                        _fileBytesFieldCollection[key] = new FormFileBytesField(fileName, fileContent);
                    }
                    //不存在的则增加
                    else
                    {
                        _fileBytesFieldCollection.Add(key, new FormFileBytesField(fileName, fileContent));
                    }
                }
            }

            /// <summary>
            /// 添加文本
            /// </summary>
            /// <param name="key"></param>
            /// <param name="content"></param>
            public void AddString(string key, string content, Encoding encoding)
            {
                // Defaults the media type to "text/plain" from the class constant.
                this.AddString(key, content, encoding, _stringMediaType);
            }

            /// <summary>
            /// 添加文本
            /// </summary>
            /// <param name="key"></param>
            /// <param name="content"></param>
            public void AddString(string key, string content, Encoding encoding, string mediaType)
            {
                //参数检查
                if (!string.IsNullOrEmpty(key) && _stringFieldCollection != null)
                {
                    //已存在的值覆盖
                    if (_stringFieldCollection.ContainsKey(key))
                    {
                        // Null content becomes empty text, because StringContent throws on null.
                        _stringFieldCollection[key] = new FormStringField(content ?? string.Empty, mediaType, encoding);
                    }
                    //不存在的则增加
                    else
                    {
                        _stringFieldCollection.Add(key, new FormStringField(content ?? string.Empty, mediaType, encoding));
                    }
                }
            }
        }

        #endregion

        #region 公共方法

        /// <summary> 
        /// HttpClient协议头信息处理
        /// </summary>
        /// <param name="url"></param>
        /// <param name="httpMethod"></param>
        /// <param name="httpHeaders"></param>
        /// <param name="httpContent"></param>
        /// <returns></returns>
        private static async Task<byte[]> ExecuteRead(string url, HttpMethod httpMethod, HttpHeaders httpHeaders, HttpContent httpContent)
        {
            // A new message is built for every call, because an HttpRequestMessage can be sent
            // only once.
            using (var httpRequestMessage = new HttpRequestMessage(httpMethod, url))
            {
                // Null content sends the request without a body. Disposing the message at the end
                // also disposes its content, so content objects, including a stream wrapped by
                // StreamContent, cannot be reused after the call.
                httpRequestMessage.Content = httpContent;
                //追加协议头
                if (httpHeaders != null)
                {
                    foreach (var kvHttpHeader in httpHeaders)
                    {
                        // TryAddWithoutValidation copies each header without format checks. It
                        // returns false instead of throwing when a header belongs only to content,
                        // such as Content-Type, so such headers are dropped without notice.
                        httpRequestMessage.Headers.TryAddWithoutValidation(kvHttpHeader.Key, kvHttpHeader.Value);
                    }
                }
                //获取响应结果(不回到调用者的同步上下文，同步等待的调用者才不会死锁)
                using (var httpResponseMessage = await _httpClientInstance.SendAsync(httpRequestMessage).ConfigureAwait(false))
                {
                    // The status code is not inspected, so an error response's body is returned
                    // just like a successful one. Only transport failures and the timeout raise
                    // exceptions.
                    return await httpResponseMessage.Content.ReadAsByteArrayAsync().ConfigureAwait(false);
                }
            }
        }

        // Uri部分
        #region Uri的请求
        /// <summary>
        /// 执行.Net内核HttpClient的Get操作
        /// </summary>
        /// <param name="uri"></param>
        /// <param name="httpHeaders">表头键值对</param>
        /// <returns></returns>
        public byte[] ExecuteGet(Uri uri, HttpHeaders httpHeaders)
        {
            // A null Uri returns null without sending anything. Otherwise AbsoluteUri passes the
            // escaped absolute form to the string overload.
            if (uri == null) return null;
            else return ExecuteGet(uri.AbsoluteUri, httpHeaders);
        }

        /// <summary>
        /// 执行.Net内核HttpClient的Get操作
        /// </summary>
        /// <param name="uri">http路径</param>
        /// <param name="httpHeaders">http包头键值对</param>
        /// <param name="nameValueCollection">参数键值对集</param>
        /// <returns></returns>
        public byte[] ExecuteGet(Uri uri, HttpHeaders httpHeaders, IEnumerable<KeyValuePair<string, string>> nameValueCollection)
        {
            if (uri == null) return null;
            else return ExecuteGet(uri.AbsoluteUri, httpHeaders, nameValueCollection);
        }

        /// <summary>
        /// 执行.Net内核HttpClient的无内容部分的POST操作
        /// </summary>
        /// <param name="uri">http路径</param>
        /// <param name="httpHeaders">http协议头</param>
        /// <returns></returns>
        public byte[] ExecutePost(Uri uri, HttpHeaders httpHeaders)
        {
            if (uri == null) return null;
            else return ExecutePost(uri.AbsoluteUri, httpHeaders);
        }

        /// <summary>
        /// 执行.Net内核HttpClient的Post操作
        /// </summary>
        /// <param name="uri">http路径</param>
        /// <param name="httpHeaders">http协议头</param>
        /// <param name="content">流文件内容</param>
        /// <returns></returns>
        public byte[] ExecutePostStreamContent(Uri uri, HttpHeaders httpHeaders, Stream content)
        {
            // When the Uri is null the stream is left untouched. Otherwise the stream is disposed
            // together with the request in the string overload.
            if (uri == null) return null;
            else return ExecutePostStreamContent(uri.AbsoluteUri, httpHeaders, content);
        }

        /// <summary>
        /// 执行.Net内核HttpClient的Post操作
        /// </summary>
        /// <param name="uri">http地址</param>
        /// <param name="httpHeaders">http协议头</param>
        /// <param name="content">流文件内容</param>
        /// <param name="bufferSize">缓冲区大小</param>
        /// <returns></returns>
        public byte[] ExecutePostStreamContent(Uri uri, HttpHeaders httpHeaders, Stream content, int bufferSize)
        {
            if (uri == null) return null;
            else return ExecutePostStreamContent(uri.AbsoluteUri, httpHeaders, content, bufferSize);
        }

        /// <summary>
        /// 执行.Net内核HttpClient的Post操作
        /// </summary>
        /// <param name="uri">http路径</param>
        /// <param name="httpHeaders">http协议头</param>
        /// <param name="content">文本内容</param>
        /// <returns></returns>
        public byte[] ExecutePostStringContent(Uri uri, HttpHeaders httpHeaders, string content)
        {
            if (uri == null) return null;
            else return ExecutePostStringContent(uri.AbsoluteUri, httpHeaders, content);
        }

        /// <summary>
        /// 执行.Net内核HttpClient的Post操作
        /// </summary>
        /// <param name="uri">http路径</param>
        /// <param name="httpHeaders">http协议头</param>
        /// <param name="content">文本内容</param>
        /// <param name="encoding">编码集</param>
        /// <returns></returns>
        public byte[] ExecutePostStringContent(Uri uri, HttpHeaders httpHeaders, string content, Encoding encoding)
        {
            if (uri == null) return null;
            else return ExecutePostStringContent(uri.AbsoluteUri, httpHeaders, content, encoding);
        }

        /// <summary>
        /// 执行.Net内核HttpClient的Post操作
        /// </summary>
        /// <param name="uri">http路径</param>
        /// <param name="httpHeaders">http协议头</param>
        /// <param name="content">文本内容</param>
        /// <param name="encoding">编码集</param>
        /// <param name="mediaType">内容媒体类型</param>
        /// <returns></returns>
        public byte[] ExecutePostStringContent(Uri uri, HttpHeaders httpHeaders, string content, Encoding encoding, string mediaType)
        {
            if (uri == null) return null;
            else return ExecutePostStringContent(uri.AbsoluteUri, httpHeaders, content, encoding, mediaType);
        }

        /// <summary>
        /// 执行.Net内核HttpClient的Post操作
        /// </summary>
        /// <param name="uri">http路径</param>
        /// <param name="httpHeaders">http协议头</param>
        /// <param name="content">字节数组</param>
        /// <returns></returns>
        public byte[] ExecutePostByteArrayContent(Uri uri, HttpHeaders httpHeaders, byte[] content)
        {
            if (uri == null) return null;
            else return ExecutePostByteArrayContent(uri.AbsoluteUri, httpHeaders, content);
        }

        /// <summary>
        /// 执行.Net内核HttpClient的Post操作
        /// </summary>
        /// <param name="uri">http路径</param>
        /// <param name="httpHeaders">http协议头</param>
        /// <param name="content">字节数组</param>
        /// <param name="offset">内容偏移量</param>
        /// <param name="count">内容字节总长度</param>
        /// <returns></returns>
        public byte[] ExecutePostByteArrayContent(Uri uri, HttpHeaders httpHeaders, byte[] content, int offset, int count)
        {
            if (uri == null) return null;
            else return ExecutePostByteArrayContent(uri.AbsoluteUri, httpHeaders, content, offset, count);
        }

        /// <summary>
        /// 执行.Net内核HttpClient的Post操作
        /// </summary>
        /// <param name="uri">http路径</param>
        /// <param name="httpHeaders">http协议头</param>
        /// <param name="formUrlEncodedContent">键值对内容相(form表单方法)</param>
        /// <returns></returns>
        public byte[] ExecutePostFormUrlEncodedContent(Uri uri, HttpHeaders httpHeaders, HttpClientFormUrlEncodedContent formUrlEncodedContent)
        {
            if (uri == null) return null;
            else return ExecutePostFormUrlEncodedContent(uri.AbsoluteUri, httpHeaders, formUrlEncodedContent);
        }

        /// <summary>
        /// 执行.Net内核HttpClient的Post操作
        /// </summary>
        /// <param name="uri">http路径</param>
        /// <param name="httpHeaders">http协议头</param>
        /// <param name="multipartFormDataContent">键值对内容相(form表单方法)</param>
        /// <returns></returns>
        public byte[] ExecutePostMultipartFormDataContent(Uri uri, HttpHeaders httpHeaders, HttpClientMultipartFormDataContent multipartFormDataContent)
        {
            if (uri == null) return null;
            else return ExecutePostMultipartFormDataContent(uri.AbsoluteUri, httpHeaders, multipartFormDataContent);
        }
        #endregion

        // string部分
        #region url地址的请求方法
        /// <summary>
        /// 执行.Net内核HttpClient的Get操作
        /// </summary>
        /// <param name="url">http路径</param>
        /// <param name="httpHeaders">http协议头</param>
        /// <returns></returns>
        public byte[] ExecuteGet(string url, HttpHeaders httpHeaders)
        {
            // Null pairs leave the url unchanged.
            return this.ExecuteGet(url, httpHeaders, null);
        }

        /// <summary>
        /// 执行.Net内核HttpClient的Get操作
        /// </summary>
        /// <param name="url">http路径</param>
        /// <param name="httpHeaders">http包头键值对</param>
        /// <param name="nameValueCollection">参数键值对集</param>
        /// <returns></returns>
        public byte[] ExecuteGet(string url, HttpHeaders httpHeaders, IEnumerable<KeyValuePair<string, string>> nameValueCollection)
        {
            List<string> kvStringCollection = null;
            if (nameValueCollection != null && nameValueCollection.Count() > 0)
            {
                kvStringCollection = new List<string>();
                foreach (var kv in nameValueCollection)
                {
                    // Key and value are percent-escaped separately, and a null value becomes
                    // empty. For example, key "q" with value "a b&c" gives "q=a%20b%26c".
                    kvStringCollection.Add(string.Format("{0}{1}{2}", Uri.EscapeDataString(kv.Key), _paramAssignment, Uri.EscapeDataString(kv.Value ?? string.Empty)));
                }
            }
            if (kvStringCollection != null && kvStringCollection.Count > 0)
            {
                // The pairs are joined with "&" and appended after "?". A url u with pairs q=1 and
                // n=2 becomes u + "?q=1&n=2".
                url += (_paramMark + string.Join(_paramJoin, kvStringCollection));
            }
            // Result blocks the calling thread until the request finishes. Failures arrive wrapped
            // in AggregateException, and the timeout appears as a TaskCanceledException inside it.
            return ExecuteRead(url, HttpMethod.Get, httpHeaders, null).Result;
        }

        /// <summary>
        /// 执行.Net内核HttpClient的无内容部分的POST操作
        /// </summary>
        /// <param name="url">http路径</param>
        /// <param name="httpHeaders">http协议头</param>
        /// <returns></returns>
        public byte[] ExecutePost(string url, HttpHeaders httpHeaders)
        {
            // The request is a POST that carries no body.
            return ExecuteRead(url, HttpMethod.Post, httpHeaders, null).Result;
        }

        /// <summary>
        /// 执行.Net内核HttpClient的Post操作
        /// </summary>
        /// <param name="url">http路径</param>
        /// <param name="httpHeaders">http协议头</param>
        /// <param name="content">流文件内容</param>
        /// <returns></returns>
        public byte[] ExecutePostStreamContent(string url, HttpHeaders httpHeaders, Stream content)
        {
            // Uses the 8192-byte default buffer.
            return ExecutePostStreamContent(url, httpHeaders, content, _defaultBufferSize);
        }

        /// <summary>
        /// 执行.Net内核HttpClient的Post操作
        /// </summary>
        /// <param name="url">http地址</param>
        /// <param name="httpHeaders">http协议头</param>
        /// <param name="content">流文件内容</param>
        /// <param name="bufferSize">缓冲区大小</param>
        /// <returns></returns>
        public byte[] ExecutePostStreamContent(string url, HttpHeaders httpHeaders, Stream content, int bufferSize)
        {
            // StreamContent reads from the stream's current position, bufferSize bytes at a time
            // while sending, and disposes the stream when the request is disposed.
            HttpContent httpContent = new StreamContent(content, bufferSize);
            return ExecuteRead(url, HttpMethod.Post, httpHeaders, httpContent).Result;
        }

        /// <summary>
        /// 执行.Net内核HttpClient的Post操作
        /// </summary>
        /// <param name="url">http路径</param>
        /// <param name="httpHeaders">http协议头</param>
        /// <param name="content">文本内容</param>
        /// <returns></returns>
        public byte[] ExecutePostStringContent(string url, HttpHeaders httpHeaders, string content)
        {
            // Falls back to UTF-8.
            return this.ExecutePostStringContent(url, httpHeaders, content, _defaultEncoding);
        }

        /// <summary>
        /// 执行.Net内核HttpClient的Post操作
        /// </summary>
        /// <param name="url">http路径</param>
        /// <param name="httpHeaders">http协议头</param>
        /// <param name="content">文本内容</param>
        /// <param name="encoding">编码集</param>
        /// <returns></returns>
        public byte[] ExecutePostStringContent(string url, HttpHeaders httpHeaders, string content, Encoding encoding)
        {
            // A null media type leaves StringContent to apply text/plain. The Content-Type header
            // also carries the charset of the chosen encoding.
            return ExecutePostStringContent(url, httpHeaders, content, encoding, null);
        }

        /// <summary>
        /// 执行.Net内核HttpClient的Post操作
        /// </summary>
        /// <param name="url">http路径</param>
        /// <param name="httpHeaders">http协议头</param>
        /// <param name="content">文本内容</param>
        /// <param name="encoding">编码集</param>
        /// <param name="mediaType">内容媒体类型</param>
        /// <returns></returns>
        public byte[] ExecutePostStringContent(string url, HttpHeaders httpHeaders, string content, Encoding encoding, string mediaType)
        {
            // StringContent throws ArgumentNullException when content is null.
            HttpContent httpContent = new StringContent(content, encoding, mediaType);
            return ExecuteRead(url, HttpMethod.Post, httpHeaders, httpContent).Result;
        }

        /// <summary>
        /// 执行.Net内核HttpClient的Post操作
        /// </summary>
        /// <param name="url">http路径</param>
        /// <param name="httpHeaders">http协议头</param>
        /// <param name="content">字节数组</param>
        /// <returns></returns>
        public byte[] ExecutePostByteArrayContent(string url, HttpHeaders httpHeaders, byte[] content)
        {
            var offset = 0;
            // The whole array is sent, so a 10-byte array gives offset 0 and count 10.
            var count = content == null ? 0 : content.Length;
            return ExecutePostByteArrayContent(url, httpHeaders, content, offset, count);
        }

        /// <summary>
        /// 执行.Net内核HttpClient的Post操作
        /// </summary>
        /// <param name="url">http路径</param>
        /// <param name="httpHeaders">http协议头</param>
        /// <param name="content">字节数组</param>
        /// <param name="offset">内容偏移量</param>
        /// <param name="count">内容字节总长度</param>
        /// <returns></returns>
        public byte[] ExecutePostByteArrayContent(string url, HttpHeaders httpHeaders, byte[] content, int offset, int count)
        {
            // offset and count select a slice: a 10-byte array with offset 2 and count 5 sends
            // bytes 2 through 6. A range that runs past the end throws
            // ArgumentOutOfRangeException.
            HttpContent httpContent = new ByteArrayContent(content, offset, count);
            return ExecuteRead(url, HttpMethod.Post, httpHeaders, httpContent).Result;
        }

        /// <summary>
        /// 执行.Net内核HttpClient的Post操作
        /// </summary>
        /// <param name="url">http路径</param>
        /// <param name="httpHeaders">http协议头</param>
        /// <param name="formUrlEncodedContent">键值对内容相(form表单方法)</param>
        /// <returns></returns>
        public byte[] ExecutePostFormUrlEncodedContent(string url, HttpHeaders httpHeaders, HttpClientFormUrlEncodedContent formUrlEncodedContent)
        {
            // A null form leaves the content null, so the POST goes out without a body.
            HttpContent httpContent = null;
            if (formUrlEncodedContent != null)
            {
                formUrlEncodedContent.BuildHttpContent(out httpContent);
            }
            return ExecuteRead(url, HttpMethod.Post, httpHeaders, httpContent).Result;
        }

        /// <summary>
        /// 执行.Net内核HttpClient的Post操作
        /// </summary>
        /// <param name="url">http路径</param>
        /// <param name="httpHeaders">http协议头</param>
        /// <param name="multipartFormDataContent">键值对内容相(form表单方法)</param>
        /// <returns></returns>
        public byte[] ExecutePostMultipartFormDataContent(string url, HttpHeaders httpHeaders, HttpClientMultipartFormDataContent multipartFormDataContent)
        {
            HttpContent httpContent = null;
            if (multipartFormDataContent != null)
            {
                // The content is built here, so file fields are read from disk at send time.
                multipartFormDataContent.BuildHttpContent(out httpContent);
            }
            return ExecuteRead(url, HttpMethod.Post, httpHeaders, httpContent).Result;
        }
        #endregion
        #endregion
    }
}
