/*
 * Shapes of the assessment records. MainWindow pairs an item with its version by Uid against UID
 * and compares version strings for equality.
 */
namespace DortaLia.Common.Model
{
    public class DtoOutAssessment
    {
        public int ID { get; set; }
        public string Uid { get; set; }
        public string Name { get; set; }
        public string Introduction { get; set; }
        public string Thumbnail { get; set; }
    }

    public class ClientVersion
    {
        public string VersionNumber { get; set; }
        public string DownloadUrl { get; set; }
    }

    public class AssessmentVersion : ClientVersion
    {
        public string UID { get; set; }
    }
}
