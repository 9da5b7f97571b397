/*
 * In-memory form of a resource description: the header fields and an ordered list of text and file
 * items parsed from JSON, plus the raw JSON kept unchanged so that it can be written back as the
 * cache file. OnlineResource walks the items and chooses how to store each one by its type.
 */
using System;
using System.Collections.Generic;

namespace CYTELOR.ResourceManager
{
    /// <summary>
    /// 资源描述
    /// </summary>
    internal class ResourceDescription
    {
        /// <summary>
        /// 内容 
        /// </summary>
        public string Content
        {
            get
            {
                return _content;
            }
        }

        private string _content;

        public ResourceDescription(string content)
        {
            // Content is fixed at construction; the item list starts empty and is filled by the
            // parser.
            _content = content;

            ResourceItems = new ResourceItemCollection();
        }

        public string Scene { get; set; }

        public string Version { get; set; }
        
        public string Culture { get; set; }

        public ResourceItemCollection ResourceItems { get; set; }
    }

    /// <summary>
    /// 资源描述项
    /// </summary>
    internal abstract class ResourceItem
    {
        /// <summary>
        /// 资源ID
        /// </summary>
        public string ResourceID { get; set; }
    }


    /// <summary>
    /// 文本资源描述项
    /// </summary>
    internal class TextResourceItem : ResourceItem
    {
        public string TextValue { get; set; }
    }

    /// <summary>
    /// 文件资源描述项
    /// </summary>
    internal class FileResourceItem : ResourceItem
    {
        /// <summary>
        /// When true, a downloaded file is written to disk; when false, it is held in memory only.
        /// </summary>
        public bool Cache { get; set; }

        public string Key { get; set; }

        /// <summary>
        /// Expected SHA-256 hash of the file, compared case-sensitively with the hash computed from
        /// disk.
        /// </summary>
        public string HashCode { get; set; }
    }

    /// <summary>
    /// 资源描述项集合
    /// </summary>
    internal class ResourceItemCollection : List<ResourceItem>
    {

    }
}
