/*
 * Shapes of the course records. Items and versions are matched by ID. CourseVersion holds a target
 * version as well as the current one.
 */
namespace DortaLia.Common.Model
{
    public class DtoOutCourse
    {
        public int ID { get; set; }
        public string Name { get; set; }
        public string Introduction { get; set; }
        public string Thumbnail { get; set; }
        public string YunBrowserName { get; set; }
    }

    public class DtoOutCourseClass
    {
    }

    public class CourseVersion
    {
        public int ID { get; set; }
        public string VersionNumber { get; set; }
        public string TargetVersionNumber { get; set; }
    }
}
