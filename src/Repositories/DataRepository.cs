/*
 * Answers each IDataRepository call with one SQLite statement, except GetEndorsements and
 * GetGradRequirementsForWizard, which run two. All statements go through the shared Query helper.
 * Query opens a fresh connection from the "jalbeLia" connection string, binds the arguments by
 * position as @p0, @p1 and so on, and maps each row with a small static mapper. The course reads
 * share one select whose fifth column repeats a course's id only when it has child courses.
 * Nothing is cached, and no state survives between calls.
 */
using jalbeLia.API.Contracts;
using jalbeLia.Data;
using Mono.Data.Sqlite;
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Data;
using System.Linq;

namespace jalbeLia.API.Repositories
{
    public class DataRepository : IDataRepository
    {
        //A course, its details, and its own id when it has child courses.
        private const string SelectCourses = "SELECT c.Id, c.Name, c.Description, c.IsAdvanced, CASE WHEN EXISTS (SELECT 1 FROM ChildCourses cc WHERE cc.CourseId = c.Id) THEN c.Id END FROM Courses c ";
        private const string AtSchool = " AND c.Id IN (SELECT CourseId FROM SchoolCourses WHERE SchoolId = @p0)";
        private const string ChildrenAtSchool = "WHERE c.Id IN (SELECT ChildCourseId FROM ChildCourses WHERE CourseId = @p1) AND c.CoreContentCategoryId = @p2" + AtSchool;

        public List<KeyValuePair<int, string>> GetAllDistricts()
        {
            return Query("SELECT Id, Name FROM Districts ORDER BY Name", IdAndName);
        }

        public List<KeyValuePair<int, string>> GetAllSchools(int districtId)
        {
            return Query("SELECT Id, Name FROM Schools WHERE DistrictId = @p0 ORDER BY Name", IdAndName, districtId);
        }

        public KeyValuePair<int, string> GetSchool(int schoolId)
        {
            // An unknown id gives an empty list, so FirstOrDefault returns the pair (0, null)
            // instead of throwing.
            return Query("SELECT Id, Name FROM Schools WHERE Id = @p0", IdAndName, schoolId).FirstOrDefault();
        }

        public List<KeyValuePair<int, string>> GetInterestQuiz()
        {
            // Reuses IdAndName on a different pair: the key is the endorsement the question points
            // to, not the question's own id.
            return Query("SELECT EndorsementId, Question FROM InterestQuizQuestions ORDER BY Id", IdAndName);
        }

        public List<Endorsement> GetEndorsements()
        {
            // All options are read once and then grouped in memory per endorsement, which avoids
            // one query per endorsement. An endorsement without options gets an empty list, not
            // null.
            var options = Query("SELECT EndorsementId, Id, Name FROM EndorsementOptions ORDER BY Id", r => new { EndorsementId = Convert.ToInt32(r[0]), Option = new KeyValuePair<int, string>(Convert.ToInt32(r[1]), (string)r[2]) });
            return Query("SELECT Id, Name FROM Endorsements ORDER BY Id", r => new Endorsement { Id = Convert.ToInt32(r[0]), Name = (string)r[1] })
                .Select(e => { e.Options = options.Where(o => o.EndorsementId == e.Id).Select(o => o.Option).ToList(); return e; }).ToList();
        }

        public List<GetContentCourses_Result> GetSchoolCourses(int schoolId, int endorsementId, int endorsementOptionId)
        {
            // The option must belong to the given endorsement (@p1 and @p2), and its courses are
            // kept only when school @p0 offers them. For example, option 1 lists courses 100 and
            // 63, but if the school teaches only 100, only 100 comes back.
            return Query(SelectCourses + "WHERE c.Id IN (SELECT oc.CourseId FROM EndorsementOptionCourses oc JOIN EndorsementOptions o ON o.Id = oc.EndorsementOptionId WHERE o.EndorsementId = @p1 AND o.Id = @p2)" + AtSchool + " ORDER BY c.Name",
                ContentCourse, schoolId, endorsementId, endorsementOptionId);
        }

        //Courses of the category offered in one of the grades, without those with prerequisites or those not advanced when asked.
        public List<GetCoursesForScheduleWizard_Result> GetCoursesForScheduleWizard(int schoolId, int coreContentCategoryId, string grades, bool excludePrereqs, bool onlyAdvancedCourses)
        {
            // The grades list is wrapped in commas and matched against each offering's grade. For
            // example, "2,4" becomes ",2,4,", which matches grade 2 through '%,2,%' but not grade
            // 12. Spaces after the commas would stop matches. The IN subquery returns a course
            // once even when it is offered in several of the grades. A false flag makes its test
            // pass for every course.
            return Query(SelectCourses + "WHERE c.CoreContentCategoryId = @p1 AND c.Id IN (SELECT CourseId FROM SchoolCourses WHERE SchoolId = @p0 AND ',' || @p2 || ',' LIKE '%,' || Grade || ',%')" +
                " AND (@p3 = 0 OR c.HasPrerequisites = 0) AND (@p4 = 0 OR c.IsAdvanced = 1) ORDER BY c.Name",
                WizardCourse, schoolId, coreContentCategoryId, grades, excludePrereqs, onlyAdvancedCourses);
        }

        public List<GetCoursesForScheduleWizard_Result> GetChildCourses(int schoolId, int courseId, int coreContentCategoryId)
        {
            // Runs the same statement as GetChildContentCourses, mapped to the wizard's result
            // type.
            return Query(SelectCourses + ChildrenAtSchool + " ORDER BY c.Name", WizardCourse, schoolId, courseId, coreContentCategoryId);
        }

        public List<KeyValuePair<int, string>> GetCoreContentCategories(int schoolId)
        {
            // Returns only categories that hold at least one course the school offers. IN keeps
            // each category once, however many of its courses match.
            return Query("SELECT Id, Name FROM CoreContentCategories WHERE Id IN (SELECT c.CoreContentCategoryId FROM Courses c JOIN SchoolCourses sc ON sc.CourseId = c.Id WHERE sc.SchoolId = @p0) ORDER BY Id", IdAndName, schoolId);
        }

        public List<GetContentCourses_Result> GetContentCourses(int schoolId, int coreContentCategoryId)
        {
            return Query(SelectCourses + "WHERE c.CoreContentCategoryId = @p1" + AtSchool + " ORDER BY c.Name", ContentCourse, schoolId, coreContentCategoryId);
        }

        public List<GetContentCourses_Result> GetChildContentCourses(int schoolId, int courseId, int coreContentCategoryId)
        {
            return Query(SelectCourses + ChildrenAtSchool + " ORDER BY c.Name", ContentCourse, schoolId, courseId, coreContentCategoryId);
        }

        public List<GetContentCourses_Result> GetSTEMRequiredCourses(int districtId)
        {
            return GetRequiredCourses(districtId, "STEM");
        }

        public List<GetContentCourses_Result> GetArtsAndHumanitiesRequiredCourses(int districtId)
        {
            return GetRequiredCourses(districtId, "Arts and Humanities");
        }

        public List<GetContentCourses_Result> GetMultidisciplinaryRequiredCourses(int districtId)
        {
            return GetRequiredCourses(districtId, "Multidisciplinary Studies");
        }

        private static List<GetContentCourses_Result> GetRequiredCourses(int districtId, string endorsement)
        {
            // Picks the endorsement by name, so the three callers' strings must equal
            // Endorsements.Name exactly or the list is empty. Courses are filtered by district
            // only, not by school.
            return Query(SelectCourses + "WHERE c.Id IN (SELECT r.CourseId FROM RequiredCourses r JOIN Endorsements e ON e.Id = r.EndorsementId WHERE r.DistrictId = @p0 AND e.Name = @p1) ORDER BY c.Name",
                ContentCourse, districtId, endorsement);
        }

        public List<KeyValuePair<int, decimal>> GetGradRequirementsForWizard(int schoolId, UserClick userClick)
        {
            // The click is stored before the credits are read, so a failed insert throws and no
            // requirements are returned.
            AddUserClick(userClick);
            // Credits are decimals, so half credits survive: a row for category 3 with 3.5 gives
            // the pair (3, 3.5).
            return Query("SELECT CoreContentCategoryId, Credits FROM GradRequirements WHERE SchoolId = @p0 ORDER BY CoreContentCategoryId",
                r => new KeyValuePair<int, decimal>(Convert.ToInt32(r[0]), Convert.ToDecimal(r[1])), schoolId);
        }

        public void AddUserClick(UserClick userClick)
        {
            // An INSERT yields no rows, so the null mapper is never called and the empty list
            // returned is discarded.
            Query<object>("INSERT INTO UserClicks (DateClicked, WhatUserClicked, UserID, UserName, UserEmail) VALUES (@p0, @p1, @p2, @p3, @p4)", null,
                userClick.DateClicked, userClick.WhatUserClicked, userClick.UserID, userClick.UserName, userClick.UserEmail);
        }

        public List<UserClick> GetUserClicks()
        {
            // Name and email become null when their column is NULL. A NULL in the clicked text
            // would fail the string cast.
            return Query("SELECT DateClicked, WhatUserClicked, UserID, UserName, UserEmail FROM UserClicks ORDER BY Id",
                r => new UserClick { DateClicked = Convert.ToDateTime(r[0]), WhatUserClicked = (string)r[1], UserID = Convert.ToInt32(r[2]), UserName = r[3] as string, UserEmail = r[4] as string });
        }

        private static KeyValuePair<int, string> IdAndName(IDataRecord r)
        {
            // A NULL name fails the cast with an exception instead of giving null.
            return new KeyValuePair<int, string>(Convert.ToInt32(r[0]), (string)r[1]);
        }

        private static GetContentCourses_Result ContentCourse(IDataRecord r)
        {
            // Only the description and the child marker may be NULL. The other columns are cast or
            // converted and fail on NULL.
            return new GetContentCourses_Result { CourseId = Convert.ToInt32(r[0]), Name = (string)r[1], Description = r[2] as string, IsAdvanced = Convert.ToBoolean(r[3]), ChildCourseCourseId = ToNullableInt(r[4]) };
        }

        private static GetCoursesForScheduleWizard_Result WizardCourse(IDataRecord r)
        {
            // Identical to ContentCourse except for the result type. CourseId is nullable there
            // but is always filled here.
            return new GetCoursesForScheduleWizard_Result { CourseId = Convert.ToInt32(r[0]), Name = (string)r[1], Description = r[2] as string, IsAdvanced = Convert.ToBoolean(r[3]), ChildCourseCourseId = ToNullableInt(r[4]) };
        }

        private static int? ToNullableInt(object value)
        {
            // Maps the fifth column of SelectCourses: NULL for a course without children,
            // otherwise its own id.
            return value is DBNull ? (int?)null : Convert.ToInt32(value);
        }

        //Runs one statement with the values as @p0, @p1, ... and maps each row it returns.
        private static List<T> Query<T>(string sql, Func<IDataRecord, T> map, params object[] values)
        {
            // Opens a new connection per call, closed at the end of the using block. A missing
            // "jalbeLia" entry throws before any SQL runs.
            using (var connection = new SqliteConnection(ConfigurationManager.ConnectionStrings["jalbeLia"].ConnectionString))
            using (var command = new SqliteCommand(sql, connection))
            {
                for (int i = 0; i < values.Length; i++)
                {
                    // Parameter names follow position, so each @pN in the SQL must line up with
                    // the order of the values. A name with no value stays unbound and reads as
                    // NULL in SQLite.
                    command.Parameters.AddWithValue("@p" + i, values[i]);
                }
                connection.Open();
                var rows = new List<T>();
                // Rows are copied into the list while the reader is open, because disposing the
                // connection ends access to them. No rows gives an empty list.
                using (var reader = command.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        rows.Add(map(reader));
                    }
                }
                return rows;
            }
        }
    }
}
