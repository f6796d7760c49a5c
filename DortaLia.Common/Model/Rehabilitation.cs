/*
 * Data shapes for rehabilitation items: DtoRehabilitation describes one item, and
 * RehabilitationVersion pairs an item ID with a version string and a target version string.
 */
namespace DortaLia.Common.Model
{
    public class DtoRehabilitation
    {
        public int ID { get; set; }
        public string Name { get; set; }
        public string EName { get; set; }
        public string Introduction { get; set; }
        public string Thumbnail { get; set; }
    }

    public class RehabilitationVersion
    {
        public int ID { get; set; }
        public string VersionNumber { get; set; }
        public string TargetVersionNumber { get; set; }
    }
}
