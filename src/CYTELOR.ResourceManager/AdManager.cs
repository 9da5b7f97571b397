/*
 * Keeps in-memory caches of ad descriptions keyed by registration code and by scene, plus a map
 * from each page's media source to a local file path, and refreshes all of them on an hourly
 * timer. Descriptions are fetched through the network service, parsed from JSON into
 * NTAdDescription objects, and written under the configured ad files root. Remote media are
 * fetched over HTTP and saved under the same root. LoadAdDescription is the entry point: it
 * answers from the caches, and for a key it has never seen it adds a null placeholder, runs one
 * refresh pass synchronously, and looks again. A 0/1 flag changed through Interlocked stops
 * refresh passes from overlapping. Initialize must be called first, since it supplies the logger
 * and network service and starts the timer.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Threading;

using Newtonsoft.Json.Linq;

using CYTELOR.Entity;
using CYTELOR.Entity.NTAds;
using CYTELOR.Interface;

namespace CYTELOR.ResourceManager
{
    /// <summary>
    /// 广告缓存的维护
    /// 1. 新的广告描述文件，下载并解析后保存到本地，共享该描述文件（缓存在内存中）
    /// 2. 每隔一定时间，1小时，根据已经缓存的数据，尝试下载最新的广告描述文件及相关的媒体文件。
    /// </summary>
    public class AdManager : IAdManager, IDisposable
    {
        /// <summary>
        /// Registration code to parsed description; a null value is a placeholder for a code that
        /// has been requested but not yet loaded successfully, and the refresh pass retries every
        /// key here, placeholders included.
        /// </summary>
        private ConcurrentDictionary<string, NTAdDescription> _cachedRegcodeAdDescription = new ConcurrentDictionary<string, NTAdDescription>();
        /// <summary>
        /// Same shape as the registration-code cache but keyed by scene name; LoadAdDescription
        /// consults it only after the registration-code cache.
        /// </summary>
        private ConcurrentDictionary<string, NTAdDescription> _cachedSceneAdDescription = new ConcurrentDictionary<string, NTAdDescription>();

        /// 用为的广告中的媒体文件保存到本地，将原来的地址修改为对应的本地地址
        private ConcurrentDictionary<string, string> _cachedAdSourceFile = new ConcurrentDictionary<string, string>();

        private static readonly string _adName = "name";                  // 广告资源名称，由制作者统一设定
        private static readonly string _adDesc = "desc";                  // 广告资源描述，由制作者统一设定
        private static readonly string _adList = "list";                  // 广告播放实体

        private static readonly string _adPageName = "name";              // 广告页面的名称，由制作者统一设定，“汉堡”等
        private static readonly string _adPageDesc = "desc";              // 广告页面的描述，由制作者统一设定，“每天早中晚各一次”
        private static readonly string _adPageType = "type";              // 广告页面的数据类型，0 -- jpg 图片文件，1 -- gif 动态图片文件， 2 -- png 图片文件， 3 -- avi 视频文件，4 -- mp4 视频文件， 5 -- html5/css/js 网页，6 -- url，7 -- text
        private static readonly string _adPageSrc = "src";                // 广告页面的数据来源路径，类型为文件或者 url
        private static readonly string _adPageTime = "time";              // 广告持续播放时间
        private static readonly string _adPageQRCode = "qrCode";          // 二维码的描述信息，如果不存在二维码的描述信息，就认为没有二维码显示
        private static readonly string _adPageOrientation = "orientation"; // 方向， 1 为横向， 0 为竖向90度， -1 为竖向 -90 度

        private static readonly string _adPageQrcodePostionX = "x";       // 二维码的在屏幕上显示的位置，距离屏幕左侧的距离，屏幕方向与屏幕显示方向一致，X 坐标为距离屏幕最上方的距离
        private static readonly string _adPageQrcodePostionY = "y";       // 二维码的在屏幕上显示的位置，距离屏幕上侧的距离，屏幕方向与屏幕显示方向一致，X 坐标为距离屏幕最最右侧的距离
        private static readonly string _adPageQrcodePostionW = "w";       // 二维码的宽度
        private static readonly string _adPageQrcodePostionH = "h";       // 二维码的高度

        private INetService _netService;
        private ILogger _logger;

        private Timer _cacheTimer;
        /// <summary>
        /// 1 while a refresh pass runs, 0 otherwise; shared by the timer callback and
        /// LoadAdDescription and only read or written through Interlocked.
        /// </summary>
        private long _cacheTimerRunning = 0;

        /// <summary>
        /// Dependencies are stored before the timer starts because refresh passes, including the
        /// one due immediately, use both.
        /// </summary>
        public void Initialize(ILogger logger, INetService netService)
        {
            _logger = logger;
            _netService = netService;

            this.StartCache();
        }

        /// <summary>
        /// Disposing the timer stops further ticks but does not wait for a pass already running on
        /// a thread-pool thread; LoadAdDescription can still run a pass synchronously afterwards.
        /// </summary>
        public void Dispose()
        {
            if (_cacheTimer != null)
            {
                _cacheTimer.Dispose();
                _cacheTimer = null;
            }
        }

        // 1小时定时开始下载新的广告
        private void StartCache()
        {
            // 1 hour expressed in milliseconds: 3,600,000.
            int interval = 1 * 60 * 60 * 1000;
            // Due time 0 runs the first pass at once on a thread-pool thread; at that moment the
            // caches are empty unless LoadAdDescription has already added keys.
            _cacheTimer = new Timer(CacheAdDescription, null, 0, interval);
        }

        /// <summary>
        /// One refresh pass: reloads each cached registration-code description, then each scene
        /// description, then downloads every known media source. The state argument is not read,
        /// which lets LoadAdDescription call it directly with null.
        /// </summary>
        private void CacheAdDescription(object state)
        {
            // Claims the running flag atomically; if another pass already holds it this call
            // returns without doing any work.
            if (Interlocked.Exchange(ref _cacheTimerRunning, 1) != 0)
            {
                return;
            }

            // 刷新所有根据注册码缓存的广告描述信息
            if (_cachedRegcodeAdDescription != null && _cachedRegcodeAdDescription.Count > 0)
            {
                // ConcurrentDictionary.Keys is a snapshot, so replacing values inside the loop
                // does not disturb the enumeration.
                foreach (string regcode in _cachedRegcodeAdDescription.Keys)
                {
                    NTAdDescription adDescription = null;
                    bool loaded = false;
                    try
                    {
                        loaded = this.LoadAdDescriptionByRegcode(regcode, out adDescription);
                    }
                    catch (Exception ex)
                    {
                        // 下载或保存描述文件出错：只跳过这一项，不让异常结束定时器线程
                        _logger?.WriteException(ex);
                    }
                    // On failure the old entry, possibly a null placeholder, is left as it was, so
                    // an earlier successful description keeps being served.
                    if (loaded)
                    {
                        if (adDescription != null)
                        {
                            _cachedRegcodeAdDescription[regcode] = adDescription;

                            if (adDescription.AdPageList != null)
                            {
                                foreach (NTAdPage page in adDescription.AdPageList)
                                {
                                    if (!string.IsNullOrEmpty(page.Source))
                                    {
                                        // Adds the source with an empty path only if it is new;
                                        // the update delegate returns the existing value, so an
                                        // already downloaded path survives until the media step
                                        // overwrites it.
                                        _cachedAdSourceFile.AddOrUpdate(page.Source, string.Empty, (a, b) => { return b; });
                                    }
                                }
                            }
                        }
                    }
                }
            }

            // 刷新所有根据场景缓存的广告描述信息
            if (_cachedSceneAdDescription != null && _cachedSceneAdDescription.Count > 0)
            {
                foreach (string scene in _cachedSceneAdDescription.Keys)
                {
                    NTAdDescription adDescription = null;
                    bool loaded = false;
                    try
                    {
                        loaded = this.LoadAdDescriptionByScene(scene, out adDescription);
                    }
                    catch (Exception ex)
                    {
                        // 下载或保存描述文件出错：只跳过这一项，不让异常结束定时器线程
                        _logger?.WriteException(ex);
                    }
                    if (loaded)
                    {
                        if (adDescription != null)
                        {
                            // Same rule as the registration-code loop: only a successful load
                            // replaces the entry.
                            _cachedSceneAdDescription[scene] = adDescription;

                            if (adDescription.AdPageList != null)
                            {
                                foreach (NTAdPage page in adDescription.AdPageList)
                                {
                                    if (!string.IsNullOrEmpty(page.Source))
                                    {
                                        _cachedAdSourceFile.AddOrUpdate(page.Source, string.Empty, (a, b) => { return b; });
                                    }
                                }
                            }
                        }
                    }
                }
            }

            // 刷新所有当前正在缓存的广告页面源文件数据
            if (_cachedAdSourceFile != null && _cachedAdSourceFile.Count > 0)
            {
                // The root is read once per pass and used for every media file below.
                string rootFilePath = NTAppConfig.GetAppAdFilesRootPath();

                foreach (string mediaKey in _cachedAdSourceFile.Keys)
                {
                    // 相对路径与 file 地址一样，按本地文件使用
                    Uri mediaUri;
                    // Sources that are not absolute URIs, such as "img/a.jpg", or that are file:
                    // URIs are not downloaded; their mapped path is the key itself.
                    if (!Uri.TryCreate(mediaKey, UriKind.Absolute, out mediaUri) || mediaUri.IsFile)
                    {
                        _cachedAdSourceFile[mediaKey] = mediaKey;
                    }
                    else
                    {
                        byte[] fileData = null;
                        try
                        {
                            // Every remote source is downloaded again on each pass, even when a
                            // local copy already exists.
                            fileData = Helper.HttpClientHelper.Instance.ExecuteGet(mediaKey, null);
                        }
                        catch (Exception ex)
                        {
                            _logger?.WriteException(ex);

                            // A failed or empty download leaves the previous mapped value, which
                            // is still an empty string if no download ever succeeded.
                            continue;
                        }

                        if (fileData == null || fileData.Length == 0)
                        {
                            continue;
                        }

                        string relativeFileKey = mediaUri.Host + mediaUri.LocalPath;
                        string localCachedFilePath = Path.Combine(rootFilePath, relativeFileKey);
                        // Skips any source whose combined path would resolve outside the ad root.
                        if (!IsPathUnderRoot(rootFilePath, localCachedFilePath))
                        {
                            continue;
                        }

                        try
                        {
                            // Missing directories are created for nested paths; the write replaces
                            // any existing file.
                            FileInfo fi = new FileInfo(localCachedFilePath);
                            if (!fi.Directory.Exists)
                            {
                                fi.Directory.Create();
                            }

                            File.WriteAllBytes(localCachedFilePath, fileData);
                        }
                        catch (Exception ex)
                        {
                            _logger?.WriteException(ex);

                            continue;
                        }

                        // The mapping changes only after the file is fully written, so a source
                        // whose save failed never points to a new path.
                        var loadedFileUri = new Uri(localCachedFilePath);
                        _cachedAdSourceFile[mediaKey] = loadedFileUri.LocalPath;
                    }
                }
            }

            // Releases the flag so the next timer tick, or a LoadAdDescription spinning on it, can
            // proceed.
            Interlocked.Exchange(ref _cacheTimerRunning, 0);
        }

        /// <summary>
        /// Resolves both paths to full form and compares prefixes ordinally, ignoring case. A
        /// separator is appended so root "/data/ad" does not accept "/data/adx/f"; an empty root
        /// means the current directory. Example: root "/data/ad" with key "ad/../../x.ad.json"
        /// resolves to "/data/x.ad.json" and is rejected.
        /// </summary>
        private static bool IsPathUnderRoot(string rootFilePath, string filePath)
        {
            string root = Path.GetFullPath(string.IsNullOrEmpty(rootFilePath) ? "." : rootFilePath);
            if (!root.EndsWith(Path.DirectorySeparatorChar.ToString()) && !root.EndsWith(Path.AltDirectorySeparatorChar.ToString()))
            {
                root += Path.DirectorySeparatorChar;
            }

            string fullPath = Path.GetFullPath(filePath);
            return fullPath.StartsWith(root, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Scene and registration-code keys follow one pattern, so a scene and a code with the same
        /// text share a file; "500230" becomes "ad/500230.ad.json" either way.
        /// </summary>
        private void PrepareAdKeyByScene(string scene, out string sceneAdKey)
        {
            sceneAdKey = "ad/" + scene + ".ad.json";
        }

        private void PrepareAdKeyByRegcode(string regcode, out string regcodeAdKey)
        {
            regcodeAdKey = "ad/" + regcode + ".ad.json";
        }

        /// <summary>
        /// Turns raw description bytes into an NTAdDescription; returns false with adDescription
        /// null for empty data, invalid JSON, or a missing "name" or "list", while "desc" may be
        /// absent. Pages keep the order of the JSON list.
        /// </summary>
        private bool ParseAdDescription(byte[] fileData, out NTAdDescription adDescription)
        {
            adDescription = null;

            // 去掉 UTF-8 数据中的 BOM 数据
            if (fileData != null && fileData.Length >= 3 && fileData[0] == 0xef && fileData[1] == 0xbb && fileData[2] == 0xbf)
            {
                // Keeps everything after the three BOM bytes, so a file holding only a BOM becomes
                // empty and is rejected below.
                byte[] data = new byte[fileData.Length - 3];
                Array.Copy(fileData, 3, data, 0, fileData.Length - 3);
                fileData = data;
            }

            if (fileData == null || fileData.Length == 0)
            {
                return false;
            }

            string fileContent = Encoding.UTF8.GetString(fileData);
            if (string.IsNullOrEmpty(fileContent))
            {
                return false;
            }

            JObject rootObject = null;
            try
            {
                rootObject = JObject.Parse(fileContent);
            }
            catch (Exception ex)
            {
                if (_logger != null)
                {
                    _logger.WriteException(ex);
                }

                return false;
            }

            if (rootObject == null)
            {
                return false;
            }

            string name = rootObject.Value<string>(_adName);
            string desc = rootObject.Value<string>(_adDesc);
            JArray list = rootObject.Value<JArray>(_adList);
            if (name == null || list == null)
            {
                return false;
            }

            adDescription = new NTAdDescription();
            adDescription.Name = name;
            adDescription.Description = desc;

            if (list != null)
            {
                adDescription.AdPageList = new List<NTAdPage>();

                // Each element is cast to JObject; an element of another JSON kind throws out of
                // this method rather than returning false.
                foreach (JObject page in list)
                {
                    string pageOrientation = page.Value<string>(_adPageOrientation);
                    string pageName = page.Value<string>(_adPageName);
                    string pageDesc = page.Value<string>(_adPageDesc);
                    string pageType = page.Value<string>(_adPageType);
                    string pageSource = page.Value<string>(_adPageSrc);
                    int pageTime = page.Value<int>(_adPageTime);

                    NTAdQrcodePosition qrcodePosition = null;
                    var adPageQrcode = page.Value<JObject>(_adPageQRCode);
                    if (adPageQrcode != null)
                    {
                        int x = adPageQrcode.Value<int>(_adPageQrcodePostionX);
                        int y = adPageQrcode.Value<int>(_adPageQrcodePostionY);
                        int w = adPageQrcode.Value<int>(_adPageQrcodePostionW);
                        int h = adPageQrcode.Value<int>(_adPageQrcodePostionH);
                        qrcodePosition = new NTAdQrcodePosition() { X = x, Y = y, W = w, H = h };
                    }

                    // 没有二维码的页面照常播放，只是不显示二维码
                    EOrientation adPageOrientation = EOrientation.Landscape;
                    EOrientation tmpOrientation;
                    // Enum.TryParse accepts member names and numeric strings; a missing or
                    // unparseable orientation keeps Landscape.
                    if (Enum.TryParse(pageOrientation, out tmpOrientation))
                    {
                        adPageOrientation = tmpOrientation;
                    }
                    EAdPageType adPageType;
                    // A page whose type does not parse is dropped without logging, so the result
                    // can hold fewer pages than the JSON list, even none, and the method still
                    // returns true.
                    if (Enum.TryParse(pageType, out adPageType))
                    {
                        adDescription.AdPageList.Add(new NTAdPage { Name = pageName, Description = pageDesc, AdPageType = adPageType, Orientation = adPageOrientation, Source = pageSource, Time = pageTime, AdQrcodePosition = qrcodePosition });
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// Fetches "ad/&lt;scene&gt;.ad.json" through the network service with scope
        /// LocalOrStorage, parses it, and only when parsing succeeds writes the raw bytes, BOM
        /// included, to the same relative path under the ad root. The caches are not touched; the
        /// refresh pass stores the result. Returns false for an empty scene, a path outside the
        /// root, no data, or unparseable data.
        /// </summary>
        private bool LoadAdDescriptionByScene(string scene, out NTAdDescription adDescription)
        {
            adDescription = null;

            if (!string.IsNullOrEmpty(scene))
            {
                string rootFilePath = NTAppConfig.GetAppAdFilesRootPath();

                // ad/中秋节.ad.json
                string sceneAdKey;
                this.PrepareAdKeyByScene(scene, out sceneAdKey);
                if (!IsPathUnderRoot(rootFilePath, Path.Combine(rootFilePath, sceneAdKey)))
                {
                    return false;
                }

                byte[] sceneAdData = null;
                // The service fills the buffer by ref; a null buffer afterwards means nothing was
                // obtained.
                _netService.DownloadResourceFile(sceneAdKey, ref sceneAdData, EFileScope.LocalOrStorage);
                if (sceneAdData != null)
                {
                    if (this.ParseAdDescription(sceneAdData, out adDescription))
                    {
                        // 将新下载的广告描述文件保存到本地，并将本地地址保存
                        string loadedFilePath = Path.Combine(rootFilePath, sceneAdKey);

                        FileInfo fi = new FileInfo(loadedFilePath);
                        if (!fi.Directory.Exists)
                        {
                            fi.Directory.Create();
                        }

                        File.WriteAllBytes(loadedFilePath, sceneAdData);

                        return true;
                    } 
                }
            }

            return false;
        }

        /// <summary>
        /// Same steps as LoadAdDescriptionByScene, keyed by registration code; file write errors
        /// propagate to the caller.
        /// </summary>
        private bool LoadAdDescriptionByRegcode(string regcode, out NTAdDescription adDescription)
        {
            adDescription = null;

            if (!string.IsNullOrEmpty(regcode))
            {
                string rootFilePath = NTAppConfig.GetAppAdFilesRootPath();

                // ad/500230.ad.json
                string regcodeAdKey;
                this.PrepareAdKeyByRegcode(regcode, out regcodeAdKey);
                if (!IsPathUnderRoot(rootFilePath, Path.Combine(rootFilePath, regcodeAdKey)))
                {
                    return false;
                }

                byte[] regcodeAdData = null;
                _netService.DownloadResourceFile(regcodeAdKey, ref regcodeAdData, EFileScope.LocalOrStorage);
                if (regcodeAdData != null)
                {
                    if (this.ParseAdDescription(regcodeAdData, out adDescription))
                    {
                        // 将新下载的广告描述文件保存到本地，并将本地地址保存
                        string loadedFilePath = Path.Combine(rootFilePath, regcodeAdKey);

                        FileInfo fi = new FileInfo(loadedFilePath);
                        if (!fi.Directory.Exists)
                        {
                            fi.Directory.Create();
                        }

                        File.WriteAllBytes(loadedFilePath, regcodeAdData);

                        return true;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// 读取本地缓存的广告描述数据
        /// </summary>
        private bool ReadCachedAdDescriptionByScene(string scene, out NTAdDescription adDescription)
        {
            adDescription = null;

            if (!string.IsNullOrEmpty(scene))
            {
                string rootFilePath = NTAppConfig.GetAppAdFilesRootPath();

                string sceneAdKey;
                this.PrepareAdKeyByScene(scene, out sceneAdKey);
                string localLoadedFilePath = Path.Combine(rootFilePath, sceneAdKey);
                if (IsPathUnderRoot(rootFilePath, localLoadedFilePath) && File.Exists(localLoadedFilePath))
                {
                    byte[] sceneAdData = File.ReadAllBytes(localLoadedFilePath);
                    if (sceneAdData != null && sceneAdData.Length > 0)
                    {
                        return this.ParseAdDescription(sceneAdData, out adDescription);
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Registration-code counterpart of ReadCachedAdDescriptionByScene.
        /// </summary>
        private bool ReadCachedAdDescriptionByRegcode(string regcode, out NTAdDescription adDescription)
        {
            adDescription = null;

            if (!string.IsNullOrEmpty(regcode))
            {
                string rootFilePath = NTAppConfig.GetAppAdFilesRootPath();

                string regcodeAdKey;
                this.PrepareAdKeyByRegcode(regcode, out regcodeAdKey);
                string localLoadedFilePath = Path.Combine(rootFilePath, regcodeAdKey);
                if (IsPathUnderRoot(rootFilePath, localLoadedFilePath) && File.Exists(localLoadedFilePath))
                {
                    byte[] regcodeAdData = File.ReadAllBytes(localLoadedFilePath);
                    if (regcodeAdData != null && regcodeAdData.Length > 0)
                    {
                        return this.ParseAdDescription(regcodeAdData, out adDescription);
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Builds a new dictionary for one caller holding only this description's sources that
        /// already appear in the shared map, so the caller gets a separate copy. A value is an
        /// empty string while its media download has not succeeded; sources not yet registered by a
        /// refresh pass are absent.
        /// </summary>
        private void PrepareCachedAdSourceFileMapData(NTAdDescription adDescription, out Dictionary<string, string> cachedAdSourceFile)
        {
            cachedAdSourceFile = new Dictionary<string, string>();

            if (adDescription != null && adDescription.AdPageList != null)
            {
                foreach (var page in adDescription.AdPageList)
                {
                    if (!string.IsNullOrEmpty(page.Source))
                    {
                        if (_cachedAdSourceFile.ContainsKey(page.Source))
                        {
                            cachedAdSourceFile[page.Source] = _cachedAdSourceFile[page.Source];
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Returns true with a description and its source map when one is cached. A non-null
        /// registration-code entry wins over the scene; a null placeholder for the code falls
        /// through to the scene. Example: first call with ("spring", "500230"), neither cached:
        /// both get placeholders, a full pass runs, and the recursive call returns whichever
        /// loaded, or false if neither did. A later call while both are still placeholders returns
        /// false at once; only the hourly pass retries them.
        /// </summary>
        public bool LoadAdDescription(string scene, string regcode, out NTAdDescription adDescription, out Dictionary<string, string> cachedAdSourceFile)
        {
            cachedAdSourceFile = null;
            adDescription = null;

            // 如果没有场景，并且没有注册码，直接返回
            if (string.IsNullOrEmpty(regcode) && string.IsNullOrEmpty(scene))
            {
                return false;
            }

            bool waitLoad = false;

            // 获取注册码文件
            if (!string.IsNullOrEmpty(regcode))
            {
                if (_cachedRegcodeAdDescription.ContainsKey(regcode))
                {
                    adDescription = _cachedRegcodeAdDescription[regcode];
                    if (adDescription != null)
                    {
                        // 根据文件地址和对应的注册码的广告描述 Page 的数据，获得相关文件的绝对地址，并用该地址的数据替换对应广告描述 Page 中的 Source 的信息
                        this.PrepareCachedAdSourceFileMapData(adDescription, out cachedAdSourceFile);

                        // 如果广告描述数据存在，就直接返回要求的广告数据
                        return true;
                    }
                }
                else
                {
                    waitLoad = true;

                    // 对广告资源进行缓存的占位
                    NTAdDescription localAdDescription = null;
                    // The update delegate keeps any value another thread stored meanwhile, so a
                    // loaded description is not replaced by null.
                    _cachedRegcodeAdDescription.AddOrUpdate(regcode, localAdDescription, (a, b) => { return b; });
                }
            }

            // 获取根据场景的广告资源文件
            if (!string.IsNullOrEmpty(scene)) // 如果有场景，就核对场景的广告
            {
                if (_cachedSceneAdDescription.ContainsKey(scene))
                {
                    adDescription = _cachedSceneAdDescription[scene];
                    if (adDescription != null)
                    {
                        // 根据文件地址和对应的场景广告描述的 Page 的数据，获得相关文件的绝对地址，并用该地址的数据替换对应广告描述 Page 中的 Source 的信息
                        this.PrepareCachedAdSourceFileMapData(adDescription, out cachedAdSourceFile);

                        return true;
                    }
                }
                else
                {
                    waitLoad = true;

                    // 对广告资源进行缓存的占位
                    NTAdDescription localAdDescription = null;
                    _cachedSceneAdDescription.AddOrUpdate(scene, localAdDescription, (a, b) => { return b; });
                }
            }

            // Every key given already existed as a placeholder, so the call fails here instead of
            // running another pass.
            if (!waitLoad)
            {
                return false;
            }

            // 等待正在进行的定时更新结束，再启动缓存的更新工作
            SpinWait.SpinUntil(() => Interlocked.Read(ref _cacheTimerRunning) == 0);
            // Runs the pass on the caller's thread; it refreshes every cached key and media
            // source, not only the new ones.
            CacheAdDescription(null);

            // Recursion goes one level deep: the keys now exist, so waitLoad stays false on the
            // second call, which returns a description or false.
            return LoadAdDescription(scene, regcode, out adDescription, out cachedAdSourceFile);
        }
    }
}
