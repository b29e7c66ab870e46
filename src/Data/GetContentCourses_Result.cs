/*
 * One course with its advanced flag and, when it has child courses, its own id again.
 */
namespace jalbeLia.Data
{
    public class GetContentCourses_Result
    {
        public int CourseId { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
        public bool IsAdvanced { get; set; }
        public int? ChildCourseCourseId { get; set; }
    }
}
