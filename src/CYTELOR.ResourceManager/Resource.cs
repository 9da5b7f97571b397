/*
 * Concrete resource values handed out by the resource manager. Each class pairs the ResourceID set
 * by BaseResource with one payload (text, a file path, raw bytes, an icon or a bitmap) and
 * implements the matching interface, which lookups test with is or as to choose the payload kind.
 */
using System.Drawing;

using CYTELOR.Interface;
using CYTELOR.Entity;

namespace CYTELOR.ResourceManager
{
    /// <summary>
    /// Holds the ID shared by every resource type; subclasses add only the payload.
    /// </summary>
    public abstract class BaseResource : IResource
    {
        public string ResourceID { get; set; }

        public BaseResource(string resourceID)
        {
            ResourceID = resourceID;
        }
    }

    public class TextResource : BaseResource, ITextResource
    {
        public string Value { get; set; }

        public TextResource(string resourceID, string value) : base(resourceID)
        {
            Value = value;
        }
    }

    public class FileResource : BaseResource, IFileResource
    {
        /// <summary>
        /// Only the path is stored; the file is opened by whoever reads it.
        /// </summary>
        public string FilePath { get; set; }

        public FileResource(string resourceID, string filePath) : base(resourceID)
        {
            FilePath = filePath;
        }
    }

    public class BytesResource : BaseResource, IBytesResource
    {
        public byte[] BytesData { get; set; }

        public BytesResource(string resourceID, byte[] bytesData) : base(resourceID)
        {
            BytesData = bytesData;
        }
    }

    public class IconImageResource : BaseResource, IIconImageResource
    {
        public Icon IconValue { get; set; }

        public IconImageResource(string resourceID, Icon icon) : base(resourceID)
        {
            IconValue = icon;
        }
    }

    public class BitmapImageResource : BaseResource, IBitmapImageResource
    {
        public Bitmap BitmapValue { get; set; }

        public BitmapImageResource(string resourceID, Bitmap bitmap) : base(resourceID)
        {
            BitmapValue = bitmap;
        }
    }
}
