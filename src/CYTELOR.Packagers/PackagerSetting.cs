/*
 * Holds five independent boolean flags that start false until set, with no logic or checks between
 * them.
 */
namespace CYTELOR.Packagers
{
    class PackagerSetting
    {
        public bool IncludeDataJSON { get; set; }
        public bool IncludeJointCSV { get; set; }
        public bool IncludeOriginalCSV { get; set; }
        public bool IncludePositionCSV { get; set; }
        public bool IncludeSkeletonCSV { get; set; }
    }
}
