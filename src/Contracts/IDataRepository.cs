/*
 * Declares the reads and writes over the course-planning database: districts, schools, quiz
 * questions, endorsements, courses by school, category or parent course, required courses and
 * graduation credits, plus storing and listing user clicks. DataRepository implements it over
 * SQLite. Most lists pair an id with a name or a credit count.
 */
using jalbeLia.Data;
using System.Collections.Generic;

namespace jalbeLia.API.Contracts
{
    public interface IDataRepository
    {
        List<KeyValuePair<int, string>> GetAllDistricts();
        List<KeyValuePair<int, string>> GetAllSchools(int districtId);
        KeyValuePair<int, string> GetSchool(int schoolId);
        List<KeyValuePair<int, string>> GetInterestQuiz();
        List<Endorsement> GetEndorsements();
        List<GetContentCourses_Result> GetSchoolCourses(int schoolId, int endorsementId, int endorsementOptionId);
        List<GetCoursesForScheduleWizard_Result> GetCoursesForScheduleWizard(int schoolId, int coreContentCategoryId, string grades, bool excludePrereqs, bool onlyAdvancedCourses);
        List<GetCoursesForScheduleWizard_Result> GetChildCourses(int schoolId, int courseId, int coreContentCategoryId);
        List<KeyValuePair<int, string>> GetCoreContentCategories(int schoolId);
        List<GetContentCourses_Result> GetContentCourses(int schoolId, int coreContentCategoryId);
        List<GetContentCourses_Result> GetChildContentCourses(int schoolId, int courseId, int coreContentCategoryId);
        List<GetContentCourses_Result> GetSTEMRequiredCourses(int districtId);
        List<GetContentCourses_Result> GetArtsAndHumanitiesRequiredCourses(int districtId);
        List<GetContentCourses_Result> GetMultidisciplinaryRequiredCourses(int districtId);
        /// <summary>
        /// Takes a click as well as the school because the implementation stores the click before
        /// returning the credits per category.
        /// </summary>
        List<KeyValuePair<int, decimal>> GetGradRequirementsForWizard(int schoolId, UserClick userClick);
        void AddUserClick(UserClick userClick);
        List<UserClick> GetUserClicks();
    }
}
