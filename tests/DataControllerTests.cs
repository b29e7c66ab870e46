/*
 * Builds one SQLite database from schema.sql plus the seed rows in a fresh temporary folder, once
 * for the whole class. It then runs Bootstrapper.Initialise and drives DataController, resolved
 * from Web API's dependency resolver, as different users. Each controller gets a request whose
 * MS_HttpContext carries a UserInfo with id 7, optional roles and a SchoolId profile value, which
 * DnnApiController.UserInfo reads back. All tests share the database, so rows written by one, such
 * as clicks, remain for the others.
 */
using DotNetNuke.Entities.Users;
using jalbeLia.API.DNN;
using jalbeLia.API.DNN.Controllers;
using jalbeLia.API.Repositories;
using jalbeLia.Data;
using Mono.Data.Sqlite;
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Web;
using System.Web.Http;
using Xunit;

namespace jalbeLia.Tests
{
    using Courses = List<GetContentCourses_Result>;
    using Names = List<KeyValuePair<int, string>>;
    using WizardResult = KeyValuePair<List<KeyValuePair<int, List<DataController.ScheduleWizardResult>>>, List<KeyValuePair<KeyValuePair<int, string>, List<DataController.ContentCourseResult>>>>;

    // The jobs through DataController as Bootstrapper joins it, over schema.sql in a temporary database and these rows.
    public class DataControllerTests
    {
        /// <summary>
        /// Endorsements are not inserted here, so their rows and ids come from schema.sql, and
        /// RequiredCourses looks two of them up by name. School 10 offers courses in grades 1 to 3,
        /// school 11 offers only course 63, and courses 100 and 67 each have one child.
        /// </summary>
        private const string Rows = @"
            INSERT INTO Districts VALUES (1, 'North'), (6, 'South');
            INSERT INTO Schools VALUES (10, 1, 'North High'), (11, 6, 'South High');
            INSERT INTO Courses (Id, CoreContentCategoryId, Name, IsAdvanced, HasPrerequisites) VALUES (100, 1, 'English I', 1, 0),
                (101, 1, 'English I Honors', 1, 0), (102, 1, 'English Basics', 0, 0), (63, 2, 'World Geography', 0, 0),
                (67, 2, 'World History', 0, 0), (68, 2, 'AP World History', 1, 0), (600, 6, 'Spanish I', 0, 0), (601, 6, 'Spanish II', 0, 1);
            INSERT INTO SchoolCourses VALUES (10, 100, 1), (10, 101, 1), (10, 102, 2), (10, 67, 2), (10, 68, 3), (10, 600, 1), (10, 601, 2), (11, 63, 4);
            INSERT INTO ChildCourses VALUES (100, 101), (67, 68);
            INSERT INTO EndorsementOptions VALUES (1, 1, 'Computer Science');
            INSERT INTO EndorsementOptionCourses VALUES (1, 100), (1, 63);
            INSERT INTO RequiredCourses SELECT 6, Id, 67 FROM Endorsements WHERE Name = 'Arts and Humanities'
                UNION ALL SELECT 6, Id, 63 FROM Endorsements WHERE Name = 'Multidisciplinary Studies';
            INSERT INTO InterestQuizQuestions (EndorsementId, Question) VALUES (1, 'Do you like building things?');
            INSERT INTO GradRequirements VALUES (10, 1, 4), (10, 3, 3.5);";

        static DataControllerTests()
        {
            // A new folder per run keeps databases from earlier runs or other processes apart.
            string dir = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            // Points the domain's DataDirectory at the folder where jalbeLia.db is built next.
            AppDomain.CurrentDomain.SetData("DataDirectory", dir);
            // The path climbs four levels from the test binaries to reach the schema in the source
            // tree.
            string schema = File.ReadAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../../../src/Data/schema.sql"));
            using (var connection = new SqliteConnection("Data Source=" + Path.Combine(dir, "jalbeLia.db")))
            using (var command = new SqliteCommand(schema + Rows, connection))
            {
                connection.Open();
                command.ExecuteNonQuery();
            }
            // Runs once for the class, after the database is filled and before any test resolves a
            // controller.
            Bootstrapper.Initialise();
        }

        //Under Mono, a System.Web HttpContext outside a site turns the configuration away from App.config, so the
        //request carries this one; the jobs that need the real one run in SiteTests.
        private class RequestContext : HttpContextBase
        {
            private readonly Hashtable items = new Hashtable();
            /// <summary>
            /// Only Items is overridden. Any other HttpContextBase member the controller touched
            /// would throw NotImplementedException.
            /// </summary>
            public override IDictionary Items { get { return items; } }
        }

        private static DataController Controller(string schoolId = "", params string[] roles)
        {
            var user = new UserInfo { UserID = 7, Username = "sam", Email = "sam@example.com", Roles = roles };
            user.Profile.SetProfileProperty("SchoolId", schoolId);
            // The controller is resolved through the global dependency resolver instead of being
            // built directly, so its constructor arguments come from there.
            var controller = (DataController)GlobalConfiguration.Configuration.DependencyResolver.GetService(typeof(DataController));
            controller.Request = new HttpRequestMessage();
            // DnnApiController.UserInfo casts this property to HttpContextBase and reads
            // Items["UserInfo"], so the user must be stored under that key.
            controller.Request.Properties["MS_HttpContext"] = new RequestContext { Items = { { "UserInfo", user } } };
            return controller;
        }

        [Fact]
        public void SurveyJobsAnswerTheirRows()
        {
            var controller = Controller();
            Assert.Equal(new[] { "North", "South" }, ((Names)controller.GetAllDistricts()).Select(d => d.Value));
            Assert.Equal(new KeyValuePair<int, string>(1, "Do you like building things?"), ((Names)controller.GetInterestQuiz()).Single());
            var stem = ((List<Endorsement>)controller.GetEndorsements()).Single(e => e.Name == "STEM");
            Assert.Equal(new KeyValuePair<int, string>(1, "Computer Science"), stem.Options.Single());
            //The option's course 63 is not taught at school 10.
            Assert.Equal(100, ((Courses)controller.GetSchoolCourses(10, 1, 1)).Single().CourseId);
        }

        [Fact]
        public void GetCoursesForWizardGroupsChildCoursesUnderTheirParents()
        {
            var result = (WizardResult)Controller().GetCoursesForWizard(10);

            //English: only advanced courses; the child course stands under its parent, not beside it.
            var english = result.Key.Single(c => c.Key == 1).Value.Single();
            Assert.Equal(100, english.ParentCourse.CourseId);
            Assert.Equal(101, english.ChildCourses.Single().CourseId);
            var socialStudies = result.Key.Single(c => c.Key == 2).Value;
            Assert.Equal("World History", socialStudies[0].ParentCourse.Name);
            Assert.Equal(68, socialStudies[0].ChildCourses.Single().CourseId);
            // A course without children carries null ChildCourses, not an empty list.
            Assert.Null(socialStudies[1].ChildCourses);
            //Languages: courses with prerequisites left out.
            Assert.Equal(600, result.Key.Single(c => c.Key == 6).Value.Single().ParentCourse.CourseId);

            // Expects the categories of school 10's courses, in id order.
            Assert.Equal(new[] { 1, 2, 6 }, result.Value.Select(c => c.Key.Key));
            var englishContent = result.Value[0].Value;
            // Content courses include the non-advanced 102 and sort by name, English Basics before
            // English I, with 101 folded under 100.
            Assert.Equal(new[] { 102, 100 }, englishContent.Select(c => c.ParentCourse.CourseId));
            Assert.Equal(101, englishContent[1].ChildCourses.Single().CourseId);
        }

        [Fact]
        public void WizardCoursesAreFilteredByGradePrerequisitesAndAdvanced()
        {
            var repo = new DataRepository();
            Func<List<GetCoursesForScheduleWizard_Result>, int?[]> ids = courses => courses.Select(c => c.CourseId).ToArray();
            // Grades 2 and 4 at school 10 match only offerings in grade 2, and in category 1 that
            // is course 102.
            Assert.Equal(new int?[] { 102 }, ids(repo.GetCoursesForScheduleWizard(10, 1, "2,4", false, false)));
            // Grade 1 adds 100 and 101, and the order is by name: English Basics, English I,
            // English I Honors.
            Assert.Equal(new int?[] { 102, 100, 101 }, ids(repo.GetCoursesForScheduleWizard(10, 1, "1,2", false, false)));
            // The advanced-only flag drops 102.
            Assert.Equal(new int?[] { 100, 101 }, ids(repo.GetCoursesForScheduleWizard(10, 1, "1,2", false, true)));
            // Excluding prerequisites drops 601, the only language course marked as having them.
            Assert.Equal(new int?[] { 600 }, ids(repo.GetCoursesForScheduleWizard(10, 6, "1,2", true, false)));
        }

        [Fact]
        public void FinishingTheWizardAndTheQuizIsRecorded()
        {
            var controller = Controller();
            // School 10's two requirement rows come back in category order, with the half credit
            // kept.
            Assert.Equal(new[] { new KeyValuePair<int, decimal>(1, 4m), new KeyValuePair<int, decimal>(3, 3.5m) },
                (List<KeyValuePair<int, decimal>>)controller.GetGradRequirementsForWizard(10));
            Assert.True(controller.FinishedInterestQuiz());

            //Only administrators see everyone's clicks.
            Assert.Throws<HttpResponseException>(() => controller.GetUserClicks());
            var clicks = (List<UserClick>)Controller("", "Administrators").GetUserClicks();
            foreach (string click in new[] { "Finished Course Wizard", "Finished Interest Quiz" })
            {
                // Each click must carry the id, name and email of the user who made it.
                Assert.Contains(clicks, c => c.WhatUserClicked == click && c.UserID == 7 && c.UserName == "sam" && c.UserEmail == "sam@example.com");
            }
        }

        [Fact]
        public void RequiredCoursesAreTheDistrictsForTheEndorsement()
        {
            // Required-course rows exist only for district 6: Arts and Humanities maps to 67 and
            // Multidisciplinary Studies to 63.
            Assert.Equal(67, ((Courses)Controller().GetArtsAndHumanitiesRequiredCourses()).Single().CourseId);
            Assert.Equal(63, ((Courses)Controller().GetMultidisciplinaryRequiredCourses()).Single().CourseId);
        }

        [Fact]
        public void GetStudentUserSchoolDependsOnTheUser()
        {
            // A user whose SchoolId is 10 gets that school's id and name.
            Assert.Equal(new KeyValuePair<int, string>(10, "North High"), Controller("10").GetStudentUserSchool());
            Assert.Equal(44, Controller("", "Administrators").GetStudentUserSchool().Key);
            // With no school and no role, the result is -1 with a null name.
            Assert.Equal(new KeyValuePair<int, string>(-1, null), Controller().GetStudentUserSchool());
        }
    }
}
