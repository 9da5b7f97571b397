/*
 * Plain data for an ad playlist: an NTAdDescription names the set and holds its pages in order,
 * and each NTAdPage gives the media kind, screen orientation, source, a time value and an optional
 * QR-code rectangle.
 */
using System.Collections.Generic;

namespace CYTELOR.Entity
{
    /// <summary>
    /// 屏幕方向：1 横向，0 竖向90度，-1 竖向-90度
    /// </summary>
    public enum EOrientation
    {
        PortraitMinus90 = -1,
        Portrait90 = 0,
        Landscape = 1
    }

    /// <summary>
    /// 广告页面的数据类型
    /// </summary>
    public enum EAdPageType
    {
        /// <summary>
        /// These numbers are part of the data format: AdManagerTests loads JSON "type": "0" as Jpg
        /// and "orientation": "1" as Landscape, so renumbering would break that mapping.
        /// </summary>
        Jpg = 0,
        Gif = 1,
        Png = 2,
        Avi = 3,
        Mp4 = 4,
        Html5 = 5,
        Url = 6,
        Text = 7
    }
}

namespace CYTELOR.Entity.NTAds
{
    /// <summary>
    /// 广告描述
    /// </summary>
    public class NTAdDescription
    {
        public string Name { get; set; }

        public string Description { get; set; }

        public List<NTAdPage> AdPageList { get; set; }
    }

    /// <summary>
    /// 广告页面
    /// </summary>
    public class NTAdPage
    {
        public string Name { get; set; }

        public string Description { get; set; }

        public EAdPageType AdPageType { get; set; }

        public EOrientation Orientation { get; set; }

        public string Source { get; set; }

        public int Time { get; set; }

        /// <summary>
        /// Null when the page's JSON has no qrCode object, as AdManagerTests checks for its second
        /// page.
        /// </summary>
        public NTAdQrcodePosition AdQrcodePosition { get; set; }
    }

    /// <summary>
    /// 二维码在屏幕上的位置
    /// </summary>
    public class NTAdQrcodePosition
    {
        public int X { get; set; }

        public int Y { get; set; }

        public int W { get; set; }

        public int H { get; set; }
    }
}
