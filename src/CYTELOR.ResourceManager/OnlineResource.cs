/*
 * Keeps localized resources in memory, one table per culture, on top of a table of local default
 * resources. The culture tables are filled from a JSON description that is downloaded through
 * INetService or read back from a cache under an application data folder. Lookups go through
 * RequireResource, which checks the given or current culture first and then the defaults; the text
 * indexer adds a further fallback to default text. UpdateCultureResource reuses an in-memory or
 * on-disk copy of each file whose SHA-256 hash matches before downloading it, reports progress
 * through a delegate, and finally rewrites the cached description. Observers are kept in a list
 * and are told of changes only when NotifyObservers is called.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Globalization;
using System.Collections;
using System.Net.Http;
using System.IO;

using Newtonsoft.Json.Linq;

using CYTELOR.Interface;
using CYTELOR.Entity;
using CYTELOR.Helper;

namespace CYTELOR.ResourceManager
{
    /// <summary>
    /// 资源管理类
    /// </summary>
    public class OnlineResource : IResourceManager
    {
        /// <summary>
        /// Culture used by RequireResource when no culture is passed; it is set by the constructor
        /// and by ChangeCultureInfo.
        /// </summary>
        public CultureInfo CurrentCulture    {    get {   return _cultureInfo;   }    }

        /// <summary>
        /// Local fallback resources keyed by resource ID, filled only by AddDefaultResource and
        /// consulted after the per-culture lookup misses.
        /// </summary>
        private Hashtable _defaultResourceHashTable;
        private CultureInfo _cultureInfo;
        /// <summary>
        /// Per-culture tables; a culture's entry is created on first use by ReadCachedResource,
        /// AddOrUpdateCultureResource or UpdateCultureResource.
        /// </summary>
        private CultureResourceCollection _cultureResourceList;
        /// <summary>
        /// Registered observers, kept free of null and duplicates by RegistOneObserver.
        /// </summary>
        private List<IResourceManagerObserver> _resourceManagerObservers = new List<IResourceManagerObserver>();

        public OnlineResource(CultureInfo cultureInfo)
        {
            _cultureInfo = cultureInfo;
            _defaultResourceHashTable = new Hashtable();
            _cultureResourceList = new CultureResourceCollection();
        }

        /// <summary>
        /// Only swaps the culture used for lookups without an explicit culture; observers are not
        /// notified here, so callers call NotifyObservers themselves if views must refresh.
        /// </summary>
        public void ChangeCultureInfo(CultureInfo cultureInfo)
        {
            _cultureInfo = cultureInfo;
        }

        /// <summary>
        /// 添加缺省资源，这些资源都是本地资源
        /// </summary>
        public void AddDefaultResource(string resourceID, IResource resourceValue)
        {
            // A null value or empty ID is ignored; an existing ID is overwritten, so the last call
            // for an ID wins.
            if( resourceValue != null && !string.IsNullOrEmpty(resourceID) && _defaultResourceHashTable != null)
            {
                if(_defaultResourceHashTable.ContainsKey(resourceID))
                {
                    _defaultResourceHashTable[resourceID] = resourceValue;
                }
                else
                {
                    _defaultResourceHashTable.Add(resourceID, resourceValue);
                }
            }
        }

        /// <summary>
        /// Calls every non-null observer in registration order, passing this manager.
        /// </summary>
        public void NotifyObservers()
        {
            if( _resourceManagerObservers != null)
            {
                for(var i=0; i < _resourceManagerObservers.Count; i++)
                {
                    IResourceManagerObserver observer = _resourceManagerObservers[i];
                    if(observer != null)
                    {
                        observer.OnNotifiedWhenResourceManagerChanged(this);
                    }
                }
            }
        }

        /// <summary>
        /// Adds the observer only if it is not already present, so registering twice still yields
        /// one call per NotifyObservers.
        /// </summary>
        public void RegistOneObserver(IResourceManagerObserver resourceManagerObserver)
        {
            if( resourceManagerObserver != null && _resourceManagerObservers != null && !_resourceManagerObservers.Contains(resourceManagerObserver))
            {
                _resourceManagerObservers.Add(resourceManagerObserver);
            }
        }

        /// <summary>
        /// Removes the observer if present; null or unknown observers are ignored.
        /// </summary>
        public void RemoveOneObserver(IResourceManagerObserver resourceManagerObserver)
        {
            if( resourceManagerObserver != null && _resourceManagerObservers != null &&  _resourceManagerObservers.Contains(resourceManagerObserver))
            {
                _resourceManagerObservers.Remove(resourceManagerObserver);
            }
        }

        /// <summary>
        /// True when a cached description file for this scene, version and culture exists and
        /// parses; the cached resource files themselves are not checked. An empty argument throws
        /// ArgumentNullException.
        /// </summary>
        public bool IsResourceCached(string scene, string version, string culture, string appDataPath)
        {
            ResourceDescription cachedResource = null;

            ReadCachedResource(scene, version, culture, appDataPath, out cachedResource);

            if (cachedResource == null)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Loads a cached description into the culture table without network access: text items are
        /// stored as text, and file items are stored as paths only when the cached file exists,
        /// with no hash check. Returns false and leaves the tables unchanged if no cached
        /// description exists.
        /// </summary>
        public bool ReadCachedResource(string scene, string version, string culture, string appDataPath)
        {
            ResourceDescription cachedResource = null;

            ReadCachedResource(scene, version, culture, appDataPath, out cachedResource);

            if (cachedResource == null)
            {
                return false;
            }

            // ReadCachedResource above has already called GetCultureInfo with this name, so an
            // unrecognized name would have thrown CultureNotFoundException before this point.
            CultureInfo cultureInfo = CultureInfo.GetCultureInfo(culture);
            CultureResource cultureResource = null;

            // Get-or-create the culture table so that items for a culture seen for the first time
            // have somewhere to go; the same pattern recurs in each AddOrUpdateCultureResource
            // overload.
            if (_cultureResourceList.ContainsKey(cultureInfo))
            {
                cultureResource = _cultureResourceList[cultureInfo];
            }
            else
            {
                cultureResource = new CultureResource();
                _cultureResourceList.Add(cultureInfo, cultureResource);
            }

            DirectoryInfo directoryInfo = new DirectoryInfo(appDataPath);

            foreach( var resourceItem in cachedResource.ResourceItems)
            {
                if( resourceItem != null && !string.IsNullOrEmpty(resourceItem.ResourceID))
                {
                    if ( resourceItem is TextResourceItem )
                    {
                        TextResourceItem textResourceItem = resourceItem as TextResourceItem;
                        cultureResource.AddResource(resourceItem.ResourceID, textResourceItem.TextValue);
                    }
                    else if ( resourceItem is FileResourceItem )
                    {
                        FileInfo fileInfo = null;

                        FileResourceItem fileResourceItem = resourceItem as FileResourceItem;

                        // The cached path comes from the item's key alone (see
                        // BuildCachedResourceIDFileName); a key that resolves outside appDataPath
                        // yields no file, and the item is skipped.
                        ReadCachedFileResourceContent(scene, culture, version, directoryInfo, fileResourceItem, out fileInfo);

                        if (fileInfo != null && fileInfo.Exists)
                        {
                            cultureResource.AddResource(resourceItem.ResourceID, fileInfo);
                        }
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// 获取本地资源文本
        /// </summary>
        public string this[string resourceID]
        {
            // Returns the text for the ID in the current culture, falling back to default text
            // when the culture entry is missing, is not text, or is empty. Returns an empty
            // string, not null, when nothing matches. Example: the culture has "" for "Title" and
            // the defaults have "Home", so the result is "Home".
            get
            {
                string text = string.Empty;

                IResource resource = RequireResource(resourceID);

                if( resource != null && resource is ITextResource )
                {
                    text = (resource as ITextResource).Value;
                }

                // This also runs when RequireResource already returned the default, which just
                // reads the same value again; the null check below keeps the result non-null.
                if( string.IsNullOrEmpty(text) && _defaultResourceHashTable != null && _defaultResourceHashTable.ContainsKey(resourceID))
                {
                    resource = _defaultResourceHashTable[resourceID] as IResource;
                    if( resource != null && resource is ITextResource)
                    {
                        text = (resource as ITextResource).Value;
                        if (text == null)
                        {
                            text = string.Empty;
                        }
                    }
                }

                return text;
            }
        }

        /// <summary>
        /// A one-argument call binds to the string indexer above, since C# prefers the overload
        /// that needs no default argument; this one is reached when a culture argument is written,
        /// and it returns the resource object of any type.
        /// </summary>
        public IResource this[string resourceID, CultureInfo cultureInfo = null]
        {
            get
            {
                return RequireResource(resourceID, cultureInfo);
            }
        }

        /// <summary>
        /// Lookup order is the given culture, else the current culture, then the default table,
        /// else null. A culture entry of any resource type wins over a default, and the default
        /// table is still tried when the culture has no table at all.
        /// </summary>
        public IResource RequireResource(string resourceID, CultureInfo cultureInfo = null)
        {
            if (cultureInfo == null)
            {
                cultureInfo = _cultureInfo;
            }

            if( cultureInfo != null && _cultureResourceList != null && _cultureResourceList.ContainsKey(cultureInfo))
            {
                var cultureResources = _cultureResourceList[cultureInfo];
                if( cultureResources != null )
                {
                    var resource = cultureResources[resourceID];
                    if( resource != null)
                    {
                        return resource as IResource;
                    }
                }
            }

            if( _defaultResourceHashTable != null && _defaultResourceHashTable.ContainsKey(resourceID))
            {
                return _defaultResourceHashTable[resourceID] as IResource;
            }

            return null;
        }

        /// <summary>
        /// Stores the text under the ID in the culture's table, creating the table if needed; a
        /// null text is ignored by CultureResource, though the empty table is still created. An
        /// empty ID or null culture does nothing.
        /// </summary>
        public void AddOrUpdateCultureResource(string resourceID, CultureInfo cultureInfo, string stringResource)
        {
            if( string.IsNullOrEmpty(resourceID) || cultureInfo == null )
            {
                return;
            }

            CultureResource cultureResource = null;

            if( _cultureResourceList.ContainsKey(cultureInfo))
            {
                cultureResource = _cultureResourceList[cultureInfo];
            }
            else
            {
                cultureResource = new CultureResource();

                _cultureResourceList.Add(cultureInfo, cultureResource);
            }

            if( cultureResource != null )
            {
                cultureResource.AddResource(resourceID, stringResource);
            }
        }

        /// <summary>
        /// Same as the text overload, but it keeps the bytes in memory as a BytesResource.
        /// </summary>
        public void AddOrUpdateCultureResource(string resourceID, CultureInfo cultureInfo, byte[] fileDataResource)
        {
            if (string.IsNullOrEmpty(resourceID) || cultureInfo == null)
            {
                return;
            }

            CultureResource cultureResource = null;

            if (_cultureResourceList.ContainsKey(cultureInfo))
            {
                cultureResource = _cultureResourceList[cultureInfo];
            }
            else
            {
                cultureResource = new CultureResource();

                _cultureResourceList.Add(cultureInfo, cultureResource);
            }

            if (cultureResource != null)
            {
                cultureResource.AddResource(resourceID, fileDataResource);
            }
        }

        /// <summary>
        /// Same pattern, storing only the file's full path as a FileResource; the file is neither
        /// read nor checked for existence.
        /// </summary>
        public void AddOrUpdateCultureResource(string resourceID, CultureInfo cultureInfo, FileInfo fileInfoResource)
        {
            if (string.IsNullOrEmpty(resourceID) || cultureInfo == null)
            {
                return;
            }

            CultureResource cultureResource = null;

            if (_cultureResourceList.ContainsKey(cultureInfo))
            {
                cultureResource = _cultureResourceList[cultureInfo];
            }
            else
            {
                cultureResource = new CultureResource();

                _cultureResourceList.Add(cultureInfo, cultureResource);
            }

            if (cultureResource != null)
            {
                cultureResource.AddResource(resourceID, fileInfoResource);
            }
        }

        /// <summary>
        /// Refreshes one scene and culture from the server. Every string argument must be non-empty
        /// or ArgumentNullException is thrown. Logger, netService and the callback may be null;
        /// with no netService nothing is downloaded, and only the cached description can be used.
        /// </summary>
        public void UpdateCultureResource(ILogger logger, INetService netService, string scene, string culture, string version, string resourceURL, string appDataPath, DownloadOnlieResourceFinishRateChanged downloadOnlieResourceFinishRateChanged = null)
        {
            if(string.IsNullOrEmpty(scene))
            {
                throw new ArgumentNullException("scene");
            }

            if(string.IsNullOrEmpty(culture))
            {
                throw new ArgumentNullException("culture");
            }

            if(string.IsNullOrEmpty(version))
            {
                throw new ArgumentNullException("version");
            }

            if(string.IsNullOrEmpty(resourceURL))
            {
                throw new ArgumentNullException("resourceURL");
            }

            if(string.IsNullOrEmpty(appDataPath))
            {
                throw new ArgumentNullException("appDataPath");
            }

            // Throws CultureNotFoundException for an unrecognized culture name before any disk or
            // network access.
            CultureInfo cultureInfo = CultureInfo.GetCultureInfo(culture);
            DirectoryInfo directoryInfo = new DirectoryInfo(appDataPath);

            ResourceDescription originalDescription = null;

            ParseCacheResourceDescription(scene, culture, version, directoryInfo, out originalDescription);

            string description = null;

            ResourceDescription resourceDescription = null;

            // A failed download is logged and leaves description null, so the cached copy becomes
            // the only source.
            DownloadDescription(netService, scene, culture, version, resourceURL, out description);

            if (!string.IsNullOrEmpty(description))
            {
                ParseResourceDescription(description, out resourceDescription);
            }


            // A description whose scene or version differs from the request is discarded; the
            // comparison ignores case, and the description's culture field is not compared.
            if (originalDescription != null)
            {
                if (string.Compare(scene, originalDescription.Scene, true) != 0)
                {
                    originalDescription = null;
                }
                if (originalDescription != null && string.Compare(version, originalDescription.Version, true) != 0)
                {
                    originalDescription = null;
                }
            }

            if (resourceDescription != null)
            {
                if (string.Compare(scene, resourceDescription.Scene, true) != 0)
                {
                    resourceDescription = null;
                }
                if (resourceDescription != null && string.Compare(version, resourceDescription.Version, true) != 0)
                {
                    resourceDescription = null;
                }
            }

            // Prefers the downloaded description and checks it against the cached one; if only the
            // cached one is left, it serves as both. With neither, nothing changes and no progress
            // is reported.
            if( originalDescription != null || resourceDescription != null)
            {
                if (resourceDescription == null)
                {
                    UpdateCultureResource(logger, netService, scene, cultureInfo, directoryInfo, originalDescription, originalDescription, downloadOnlieResourceFinishRateChanged);
                }
                else
                {
                    UpdateCultureResource(logger, netService, scene, cultureInfo, directoryInfo, resourceDescription, originalDescription, downloadOnlieResourceFinishRateChanged);
                }
            }
            
        }

        #region internal functions

        /// <summary>
        /// Applies a description to the culture's table. Text items are stored directly. Each file
        /// item with a key and hash is taken from the first source whose SHA-256 hash matches the
        /// description: the file already registered, then the cached file when the previous
        /// description listed it with the same hash, then the file at its cache path, then a
        /// download. After the last item, the description's raw content is written to the cache for
        /// later runs.
        /// </summary>
        internal void UpdateCultureResource(ILogger logger, INetService netService, string scene, CultureInfo cultureInfo, DirectoryInfo directoryInfo, ResourceDescription resourceDescription, ResourceDescription originalDescription, DownloadOnlieResourceFinishRateChanged downloadOnlieResourceFinishRateChanged = null)
        {
            if(string.IsNullOrEmpty(scene))
            {
                throw new ArgumentNullException("scene");
            }

            if(cultureInfo == null)
            {
                throw new ArgumentNullException("cultureInfo");
            }

            if(directoryInfo == null)
            {
                throw new ArgumentNullException("directoryInfo");
            }

            if(resourceDescription == null )
            {
                throw new ArgumentNullException("resourceDescription");
            }

            // The version used in cache paths comes from the description, not the caller; the
            // public overload has already made the two equal.
            string culture = cultureInfo.Name;

            string version = resourceDescription.Version;

            CultureResource cultureResource = null;

            if ( _cultureResourceList.ContainsKey(cultureInfo) )
            {
                cultureResource = _cultureResourceList[cultureInfo];
            }
            else
            {
                cultureResource = new CultureResource();
                _cultureResourceList.Add(cultureInfo, cultureResource);
            }

            // With no items, a given callback gets rate 1 and speed 0, and the method returns
            // before the cached description is written.
            if (resourceDescription.ResourceItems == null || resourceDescription.ResourceItems.Count <= 0)
            {
                if(downloadOnlieResourceFinishRateChanged != null)
                {
                    downloadOnlieResourceFinishRateChanged.Invoke(1, 0, "description: no resource items");

                    return;
                }
            }

            // Sum of downloaded byte counts only; reused local files add nothing, so the speed
            // figure reflects network traffic alone.
            int totalResourceItemSize = 0;
            // Counts every item, including null or skipped ones, so progress reaches 100% exactly
            // on the last item.
            int finishCount = 0;

            // Start time for the bytes-per-second speed figure.
            DateTime startDateTime = DateTime.Now;

            foreach( var resourceItem in resourceDescription.ResourceItems)
            {
                if( resourceItem != null && !string.IsNullOrEmpty(resourceItem.ResourceID))
                {
                    if ( resourceItem is TextResourceItem )
                    {
                        TextResourceItem textResourceItem = resourceItem as TextResourceItem;
                        cultureResource.AddResource(resourceItem.ResourceID, textResourceItem.TextValue);
                    }
                    else if ( resourceItem is FileResourceItem )
                    {
                        FileResourceItem fileResourceItem = resourceItem as FileResourceItem;

                        // File items lacking a key or a hash are left untouched, so any earlier
                        // entry for that ID stays.
                        if (!string.IsNullOrEmpty(fileResourceItem.Key) && !string.IsNullOrEmpty(fileResourceItem.HashCode))
                        {
                            string fileKey = fileResourceItem.Key;

                            string fileHashCode = fileResourceItem.HashCode;

                            string resourceID = fileResourceItem.ResourceID;

                            bool isResourceUpToDate = false;

                            // 如果目前的语言资源中文件的哈希码与描述文件的哈希码一致，则说明文件不需要下载
                            IResource resource = cultureResource[resourceID];
                            // Only file-path resources are checked here; a BytesResource from an
                            // earlier in-memory download never counts as up to date and is fetched
                            // again.
                            if( resource != null && resource is IFileResource)
                            {
                                FileInfo fileInfo = new FileInfo((resource as IFileResource).FilePath);

                                string culturalFileHashCode = null;

                                HashHelper.Instance.CalcFileSHA256HashCode(fileInfo, out culturalFileHashCode);

                                // Ordinal, case-sensitive comparison, so the description's hash
                                // string must use the same letter case as HashHelper's output to
                                // match.
                                if ( string.Compare(culturalFileHashCode, fileHashCode, false) == 0)
                                {
                                    isResourceUpToDate = true;
                                }

                            }

                            if (!isResourceUpToDate)
                            {
                                // 判断本地缓存文件资源
                                ResourceItem localResourceItem = null;

                                // The previous description is consulted only for items flagged
                                // Cache; its entry is found by ID, ignoring case.
                                if( fileResourceItem.Cache && originalDescription != null && originalDescription.ResourceItems != null)
                                {
                                    var items = from x in originalDescription.ResourceItems where (x is FileResourceItem && string.Compare(x.ResourceID, resourceID, true) == 0) select x;

                                    if( items != null)
                                    {
                                        localResourceItem = items.FirstOrDefault();
                                    }
                                }

                                bool localResourceHashCheckFail = true;

                                if (localResourceItem != null)
                                {
                                    FileResourceItem localFileResource = localResourceItem as FileResourceItem;

                                    // The previous entry counts only if it was also cached and
                                    // carried the same hash, so the file on disk should be that
                                    // version; the hash is then recomputed to confirm it.
                                    if (localFileResource.Cache && localFileResource.HashCode == fileHashCode)
                                    {
                                        // 测试本地缓存文件是否真的存在
                                        FileInfo fileInfo = null;

                                        // The path depends only on the key, so this is the same
                                        // file the download branch below would write.
                                        ReadCachedFileResourceContent(scene, culture, version, directoryInfo, fileResourceItem, out fileInfo);

                                        if (fileInfo != null && fileInfo.Exists)
                                        {

                                            string localFileHashCode = null;

                                            HashHelper.Instance.CalcFileSHA256HashCode(fileInfo, out localFileHashCode);

                                            if (string.Compare(localFileHashCode, fileHashCode, false) == 0)
                                            {
                                                localResourceHashCheckFail = false;

                                                cultureResource.AddResource(resourceItem.ResourceID, fileInfo);
                                            }
                                        }
                                    }
                                }

                                if ( localResourceHashCheckFail )
                                {
                                    // Without a net service or key there is no further source, and
                                    // the item stays unresolved.
                                    if (netService != null && !string.IsNullOrEmpty(fileKey))
                                    {
                                        // 测试本地缓存文件是否真的存在

                                        string fileName = null;

                                        BuildCachedResourceIDFileName(scene, culture, version, directoryInfo, fileResourceItem, out fileName);

                                        // Covers a matching file on disk even when the previous
                                        // description is missing or lists a different hash.
                                        if (File.Exists(fileName))
                                        {
                                            FileInfo fileInfo = new FileInfo(fileName);

                                            string localFileHashCode = null;

                                            HashHelper.Instance.CalcFileSHA256HashCode(fileInfo, out localFileHashCode);

                                            if (string.Compare(localFileHashCode, fileHashCode, false) == 0)
                                            {
                                                localResourceHashCheckFail = false;

                                                cultureResource.AddResource(resourceItem.ResourceID, fileInfo);
                                            }
                                        }

                                        if (localResourceHashCheckFail)
                                        {
                                            byte[] fileBytes = null;

                                            // 网络下载文件
                                            try
                                            {
                                                // Errors are logged and swallowed; fileBytes stays
                                                // null and the item is skipped, but it still counts
                                                // toward progress.
                                                netService.DownloadResourceFile(fileKey, ref fileBytes, EFileScope.EFS_Cache);
                                            }
                                            catch (Exception ex)
                                            {
                                                if(logger != null)
                                                {
                                                    logger.WriteException(ex);
                                                }
                                            }
                                            

                                            if (fileBytes != null)
                                            {
                                                totalResourceItemSize += fileBytes.Length;

                                                // Items with cache set to false are kept only in
                                                // memory and never touch the disk.
                                                if (!fileResourceItem.Cache)
                                                {
                                                    cultureResource.AddResource(resourceItem.ResourceID, fileBytes);
                                                }
                                                else
                                                {
                                                    string fileName2 = null;

                                                    // A key that resolves outside appDataPath yields no
                                                    // name, so the bytes are discarded and nothing is
                                                    // registered.
                                                    BuildCachedResourceIDFileName(scene, culture, version, directoryInfo, fileResourceItem, out fileName2);

                                                    if (!string.IsNullOrEmpty(fileName2))
                                                    {
                                                        string directory = Path.GetDirectoryName(fileName2);
                                                        if (!string.IsNullOrEmpty(directory))
                                                        {
                                                            if (!Directory.Exists(directory))
                                                            {
                                                                Directory.CreateDirectory(directory);
                                                            }
                                                        }

                                                        // FileMode.Create overwrites any stale copy that
                                                        // failed the hash check above.
                                                        using (FileStream stream = File.Open(fileName2, FileMode.Create))
                                                        {
                                                            stream.Write(fileBytes, 0, fileBytes.Length);
                                                        }

                                                        cultureResource.AddResource(resourceItem.ResourceID, new FileInfo(fileName2));
                                                    }
                                                }

                                            }
                                        }
                                    }
                                }

                            }

                        }


                    }
                }

                finishCount++;

                // Entered on every item when a callback exists; without one, it is entered only on
                // the last item, so the description is still cached.
                if(downloadOnlieResourceFinishRateChanged != null || finishCount >= resourceDescription.ResourceItems.Count)
                {
                    if(finishCount >= resourceDescription.ResourceItems.Count)
                    {
                        string cachedDescriptionFileName = null;

                        // Written only after all items, so an exception partway through leaves the
                        // earlier cached description in place.
                        BuildCachedDescriptionFileName(scene, culture, version, directoryInfo, out cachedDescriptionFileName);

                        if (!string.IsNullOrEmpty(cachedDescriptionFileName))
                        {
                            string directory = Path.GetDirectoryName(cachedDescriptionFileName);

                            if (!string.IsNullOrEmpty(directory))
                            {
                                if (!Directory.Exists(directory))
                                {
                                    Directory.CreateDirectory(directory);
                                }
                            }

                            using (FileStream fs = new FileStream(cachedDescriptionFileName, FileMode.Create))
                            {
                                using (StreamWriter sw = new StreamWriter(fs, System.Text.Encoding.UTF8))
                                {
                                    // The raw JSON is saved unchanged, so
                                    // ParseCacheResourceDescription can read it back with the same
                                    // parser.
                                    sw.Write(resourceDescription.Content);
                                }

                            }

                        }
                    }

                    // Example: 3 of 4 items done gives rate 0.75 and the message "75%"; speed is
                    // downloaded bytes divided by elapsed seconds.
                    double rate = finishCount * 1.0d / resourceDescription.ResourceItems.Count;

                    double speed = totalResourceItemSize * 1.0d / (DateTime.Now - startDateTime).TotalSeconds;

                    downloadOnlieResourceFinishRateChanged?.Invoke(rate, speed, string.Format("{0}%", (rate * 100.0d).ToString("F0")));
                }
                
            }
        }

        internal void CalcURLFileName(string url, out string fileName)
        {
            fileName = null;

            if (!string.IsNullOrEmpty(url))
            {
                int index = url.LastIndexOf('/');

                if (index >= 0)
                {
                    fileName = url.Substring(index + 1);
                }
            }
        }

        /// <summary>
        /// Takes the text after the last '.' of the file name: "logo.tar.gz" gives "gz", and a name
        /// with no dot gives null.
        /// </summary>
        internal void CalcURLExtention(string url, out string extention)
        {
            extention = null;

            if (!string.IsNullOrEmpty(url))
            {
                string fileName = null;

                CalcURLFileName(url, out fileName);

                if (!string.IsNullOrEmpty(fileName))
                {
                    int index = fileName.LastIndexOf('.');

                    if(index >= 0)
                    {
                        extention = fileName.Substring(index + 1);
                    }
                }
            }
        }

        #region parse description

        /// <summary>
        /// Builds a ResourceDescription from JSON with scene, culture and version strings, a
        /// resourceText array of {id, value} and a resourceFile array of {id, key, cache,
        /// hashcode}. JObject.Parse throws on malformed JSON. Items with a missing or empty id are
        /// dropped, text items come before file items, and the raw text is kept in Content.
        /// </summary>
        internal void ParseResourceDescription(string description, out ResourceDescription resourceDescription)
        {
            resourceDescription = null;

            JObject descriptionObject = JObject.Parse(description);
            if (descriptionObject != null)
            {
                JToken sceneJToken = descriptionObject.GetValue("scene");
                JToken cultureJToken = descriptionObject.GetValue("culture");
                JToken versionJToken = descriptionObject.GetValue("version");

                JToken resourceTextJToken = descriptionObject.GetValue("resourceText");
                JToken resourceFileJToken = descriptionObject.GetValue("resourceFile");

                resourceDescription = new ResourceDescription(description);

                if (sceneJToken != null)
                {
                    resourceDescription.Scene = sceneJToken.Value<string>();
                }

                if (cultureJToken != null)
                {
                    resourceDescription.Culture = cultureJToken.Value<string>();
                }

                if (versionJToken != null)
                {
                    resourceDescription.Version = versionJToken.Value<string>();
                }

                if (resourceTextJToken != null && resourceTextJToken is JArray)
                {
                    foreach (JObject jsonObject in resourceTextJToken as JArray)
                    {
                        if (jsonObject != null)
                        {
                            JToken idJToken = jsonObject.GetValue("id");
                            JToken valueJToken = jsonObject.GetValue("value");

                            if (idJToken != null)
                            {
                                string idValue = null;

                                idValue = idJToken.Value<string>();

                                if (!string.IsNullOrEmpty(idValue))
                                {
                                    string valueValue = null;

                                    if (valueJToken != null)
                                    {
                                        valueValue = valueJToken.Value<string>();
                                    }

                                    // A missing value becomes an empty string so that the text is
                                    // still stored, since CultureResource ignores null text.
                                    resourceDescription.ResourceItems.Add(new TextResourceItem() { ResourceID = idValue, TextValue = valueValue == null ? string.Empty : valueValue });
                                }
                            }
                        }
                    }
                }

                if (resourceFileJToken != null && resourceFileJToken is JArray)
                {
                    foreach (JObject jsonObject in resourceFileJToken as JArray)
                    {
                        if (jsonObject != null)
                        {
                            JToken idJToken = jsonObject.GetValue("id");
                            JToken keyJToken = jsonObject.GetValue("key");
                            JToken cacheJToken = jsonObject.GetValue("cache");
                            JToken hashJToken = jsonObject.GetValue("hashcode");

                            if (idJToken != null)
                            {
                                string idValue = null;

                                idValue = idJToken.Value<string>();

                                if (!string.IsNullOrEmpty(idValue))
                                {
                                    string keyValue = null;
                                    // Cache defaults to true when absent, so files are written to
                                    // disk unless the description sets it to false.
                                    bool cacheValue = true;
                                    string hashValue = null;

                                    if (keyJToken != null)
                                    {
                                        keyValue = keyJToken.Value<string>();
                                    }
                                    if (cacheJToken != null)
                                    {
                                        cacheValue = cacheJToken.Value<bool>();
                                    }
                                    if (hashJToken != null)
                                    {
                                        hashValue = hashJToken.Value<string>();
                                    }

                                    // Key and hash may be null here; UpdateCultureResource then
                                    // skips the item.
                                    resourceDescription.ResourceItems.Add(new FileResourceItem() { ResourceID = idValue, Key = keyValue, Cache = cacheValue, HashCode = hashValue });
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Relative download key. Example: scene "main", culture "zh-CN" and version "1.2" give
        /// "1.2/main/zh-CN/1.2.json".
        /// </summary>
        internal void BuildResourceDescriptionKey(string scene, string culture, string version, out string resourceDescriptionKey)
        {
            resourceDescriptionKey = string.Format("{0}/{1}/{2}/{3}.json",version, scene, culture, version);
        }

        /// <summary>
        /// Gives appDataPath\version\scene\culture, and throws ArgumentNullException for any empty
        /// part.
        /// </summary>
        internal void BuildCachedResourceDirectory(string scene, string culture, string version, DirectoryInfo directoryInfo, out string cacheFolderPath)
        {
            if (string.IsNullOrEmpty(scene))
            {
                throw new ArgumentNullException("scene");
            }

            if(string.IsNullOrEmpty(culture))
            {
                throw new ArgumentNullException("culture");
            }

            if (string.IsNullOrEmpty(version))
            {
                throw new ArgumentNullException("version");
            }

            if (directoryInfo == null)
            {
                throw new ArgumentNullException("directoryInfo");
            }

            cacheFolderPath = Path.Combine(directoryInfo.FullName, version, scene, culture);
        }

        /// <summary>
        /// Returns null unless the base directory already exists and all three parts are given.
        /// Example: version "1.2", scene "main" and culture "zh-CN" give
        /// appDataPath\1.2\main\zh-CN\1.2.json.
        /// </summary>
        internal void BuildCachedDescriptionFileName(string scene, string culture, string version, DirectoryInfo directoryInfo, out string cachedDescriptionFileName)
        {
            cachedDescriptionFileName = null;

            if( directoryInfo != null && directoryInfo.Exists)
            {
                if(!string.IsNullOrEmpty(scene) && !string.IsNullOrEmpty(culture) && !string.IsNullOrEmpty(version))
                {
                    string cachedFolderPath = null;

                    BuildCachedResourceDirectory(scene, culture, version, directoryInfo, out cachedFolderPath);

                    cachedDescriptionFileName = Path.Combine(cachedFolderPath, string.Format("{0}.json", version));
                }
            }
        }

        /// <summary>
        /// Returns null when the file is missing or empty or its name cannot be built; malformed
        /// JSON throws from the parser.
        /// </summary>
        internal void ParseCacheResourceDescription(string scene, string culture, string version, DirectoryInfo directoryInfo, out ResourceDescription resourceDescription)
        {
            resourceDescription = null;

            // 对于缓存文件的解析，返回null，说明没有缓存文件
            string cachedDescriptionFileName = null;

            BuildCachedDescriptionFileName(scene, culture, version, directoryInfo, out cachedDescriptionFileName);

            if ( !string.IsNullOrEmpty(cachedDescriptionFileName) && File.Exists(cachedDescriptionFileName))
            {
                string cachedDescriptionContent = File.ReadAllText(cachedDescriptionFileName);

                if(!string.IsNullOrEmpty(cachedDescriptionContent))
                {
                    ParseResourceDescription(cachedDescriptionContent, out resourceDescription);
                }
            }
        }

        /// <summary>
        /// Maps a file item's key to a path under the base folder; scene, culture and version do
        /// not enter the path. Slashes become backslashes and one leading separator is removed, so
        /// "/img/logo.png" under C:\Data gives C:\Data\img\logo.png.
        /// </summary>
        internal void BuildCachedResourceIDFileName(string scene, string culture, string version, DirectoryInfo directoryInfo, FileResourceItem fileResource, out string fileName)
        {
            fileName = null;

            string key = null;

            if( fileResource != null && !string.IsNullOrEmpty(fileResource.Key))
            {
                key = fileResource.Key.Replace("/", "\\").Trim();
            }

            if (!string.IsNullOrEmpty(key))
            {
                if(key.StartsWith("\\"))
                {
                    key = key.Substring(1);
                }

                string baseFolder = directoryInfo.FullName;

                // The trailing separator makes the prefix test below exact, so a sibling folder
                // such as C:\DataX does not pass as inside C:\Data.
                if (!baseFolder.EndsWith(Path.DirectorySeparatorChar.ToString()))
                {
                    baseFolder += Path.DirectorySeparatorChar;
                }

                // GetFullPath resolves ".." segments; a key that climbs out of the base folder
                // fails the prefix test and leaves fileName null.
                string fullName = Path.GetFullPath(Path.Combine(baseFolder, key));

                if (fullName.StartsWith(baseFolder, StringComparison.OrdinalIgnoreCase))
                {
                    fileName = fullName;
                }
            }
        }

        /// <summary>
        /// Returns a FileInfo only when the mapped path exists; the file's hash is not checked
        /// here.
        /// </summary>
        internal void ReadCachedFileResourceContent(string scene, string culture, string version, DirectoryInfo directoryInfo, FileResourceItem fileResource, out FileInfo fileInfo)
        {
            fileInfo = null;

            string fileName = null;

            BuildCachedResourceIDFileName(scene, culture, version, directoryInfo, fileResource, out fileName);

            if( !string.IsNullOrEmpty(fileName) && File.Exists(fileName))
            {
                fileInfo = new FileInfo(fileName);
            }
        }

        #endregion

        /// <summary>
        /// Validates the arguments and then reads the cached description. The argument order here
        /// is scene, version, culture, while the path builders take scene, culture, version.
        /// </summary>
        internal void ReadCachedResource(string scene, string version, string culture, string appDataPath, out ResourceDescription cachedResource)
        {
            if(string.IsNullOrEmpty(scene))
            {
                throw new ArgumentNullException("scene");
            }

            if(string.IsNullOrEmpty(version))
            {
                throw new ArgumentNullException("version");
            }

            if(string.IsNullOrEmpty(culture))
            {
                throw new ArgumentNullException("culture");
            }

            if (string.IsNullOrEmpty(appDataPath))
            {
                throw new ArgumentNullException("appDataPath");
            }

            // Only validates the culture name: an unrecognized name throws
            // CultureNotFoundException.
            CultureInfo.GetCultureInfo(culture);
            DirectoryInfo directoryInfo = new DirectoryInfo(appDataPath);

            // 对于缓存文件的解析，返回null，说明没有缓存文件
            ParseCacheResourceDescription(scene, culture, version, directoryInfo, out cachedResource);
        }

        /// <summary>
        /// 下载描述文件内容(非缓存文件)
        /// </summary>
        internal void DownloadDescription(INetService netService, string scene, string culture, string version, string resourceDomain, out string description)
        {
            // Downloads the description by its relative key through netService; resourceDomain
            // must be non-empty but does not enter the key. Errors are logged through
            // netService.Logger and leave description null, and the bytes are decoded as UTF-8.
            description = null;

            if(netService != null && !string.IsNullOrEmpty(scene) && !string.IsNullOrEmpty(culture) && !string.IsNullOrEmpty(version) && !string.IsNullOrEmpty(resourceDomain))
            {
                string resourceDescriptionURL = null;

                BuildResourceDescriptionKey(scene, culture, version, out resourceDescriptionURL);

                if (!string.IsNullOrEmpty(resourceDescriptionURL))
                {
                    byte[] fileBytes = null;

                    // 网络下载文件
                    try
                    {
                        netService.DownloadResourceFile(resourceDescriptionURL, ref fileBytes, EFileScope.EFS_Cache);
                    }
                    catch (Exception ex)
                    {
                        if(netService.Logger != null)
                        {
                            netService.Logger.WriteException(ex);
                        }
                    }

                    if (fileBytes != null)
                    {
                        description = System.Text.Encoding.UTF8.GetString(fileBytes);
                    }
                }
            }
        }

        /// <summary>
        /// 下载描述文件内容(非缓存文件)
        /// </summary>
        internal void ParseOnlineResourceDescription(INetService netService, string scene, string culture, string version, string resourceDomain, out ResourceDescription resourceDescription)
        {
            // Downloads and parses in one step; the result is null when an argument is missing or
            // the download fails or returns nothing.
            resourceDescription = null;

            if (netService != null && !string.IsNullOrEmpty(scene) && !string.IsNullOrEmpty(culture) && !string.IsNullOrEmpty(version) && !string.IsNullOrEmpty(resourceDomain))
            {
                string description = null;

                DownloadDescription(netService, scene, culture, version, resourceDomain, out description);

                if (!string.IsNullOrEmpty(description))
                {
                    ParseResourceDescription(description, out resourceDescription);
                }
            }
        }

        #endregion
    }

    #region internal classes

    /// <summary>
    /// Holds one culture's resources keyed by resource ID. Each AddResource overwrites by ID, so an
    /// ID can change from text to file, and null values are ignored.
    /// </summary>
    internal class CultureResource
    {

        private Hashtable _resourceTable;

        public CultureResource()
        {
            _resourceTable = new Hashtable();
        }

        public int ResourceCount
        {
            get
            {
                if (_resourceTable != null)
                {
                    return _resourceTable.Count;
                }

                return 0;
            }
        }

        public IResource this[string resourceID]
        {
            get
            {
                // An empty or unknown ID gives null, because the Hashtable indexer returns null
                // for a missing key.
                if(string.IsNullOrEmpty(resourceID))
                {
                    return null;
                }

                object obj = _resourceTable[resourceID];

                if(obj != null )
                {
                    return obj as IResource;
                }

                return null;
            }
        }

        public void AddResource(string resourceID, string stringResource)
        {
            if(_resourceTable == null)
            {
                return;
            }

            if(stringResource != null)
            {
                // Wraps the string in a new TextResource, replacing any earlier entry of any type
                // under this ID.
                _resourceTable[resourceID] = new TextResource(resourceID, stringResource);
            }
        }

        public void AddResource(string resourceID, byte[] fileDataResource)
        {
            if (_resourceTable == null)
            {
                return;
            }

            if (fileDataResource != null)
            {
                _resourceTable[resourceID] = new BytesResource(resourceID, fileDataResource);
            }
        }

        public void AddResource(string resourceID, FileInfo fileInfoResource)
        {
            if (_resourceTable == null)
            {
                return;
            }

            if (fileInfoResource != null)
            {
                // Only the full path is kept, so later reads see whatever is on disk at that time.
                _resourceTable[resourceID] = new FileResource(resourceID, fileInfoResource.FullName);
            }
        }
    }

    /// <summary>
    /// Culture tables keyed by CultureInfo and filled through get-or-create lookups in
    /// OnlineResource.
    /// </summary>
    internal class CultureResourceCollection : Dictionary<CultureInfo, CultureResource>
    {

    }

    #endregion

    /// <summary>
    /// Progress callback: rate from 0 to 1, speed in downloaded bytes per second, and a message
    /// such as "75%" or a note when the description has no items.
    /// </summary>
    public delegate void DownloadOnlieResourceFinishRateChanged(double rate, double speed, string message);
}
