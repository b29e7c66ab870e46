/*
 * Serves Web API actions over an injected IDataRepository: lookups for districts, schools,
 * quizzes, endorsements and courses, a course wizard, click tracking, student registration and a
 * PDF export of a graduation plan. Several actions read the signed-in DNN user, either through
 * UserInfo or from the UserInfo item of the underlying HttpContext, and take district or school
 * ids from that user's profile. The wizard actions group each category's courses into parents with
 * their child courses, and drop any parent that also shows up as a child. GetUserClick builds
 * click records, and the repository stores them when the wizard or quiz is finished or a PDF is
 * downloaded or emailed.
 */
using jalbeLia.API.Contracts;
using jalbeLia.Data;
using DotNetNuke.Web.Api;
using jalbeLia.Data.Models;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Mail;
using System.Text;
using System.Web.Http;
using DotNetNuke.Entities.Users;
using System.Web;
using DotNetNuke.Security.Membership;
using DotNetNuke.Entities.Profile;
using DotNetNuke.Services.Mail;
using System.Security.Cryptography.X509Certificates;
using System.IO;

namespace jalbeLia.API.DNN.Controllers
{
    public class DataController : DnnApiController
    {
        /// <summary>
        /// Supplied by the Unity resolver that Bootstrapper sets up; every data lookup and click
        /// record in this controller goes through it.
        /// </summary>
        private IDataRepository repo;

        public DataController(IDataRepository repo)
        {
            this.repo = repo;
        }

        #region Survey
        [AllowAnonymous, HttpGet]
        public object GetAllDistricts()
        {
            return repo.GetAllDistricts();
        }

        [AllowAnonymous, HttpGet]
        public object GetAllSchools()
        {
            object result;
            // Web API exposes the underlying ASP.NET context under the MS_HttpContext key, and the
            // DNN user is read from its UserInfo item.
            Request.Properties.TryGetValue("MS_HttpContext", out result);
            var httpContext = (HttpContextWrapper)result;
            var user = (UserInfo)httpContext.Items["UserInfo"];

            // A missing or non-numeric DistrictId profile value leaves districtId at 0, and 0 is
            // passed to the repository as it is.
            int.TryParse(user.Profile["DistrictId"], out int districtId);

            return repo.GetAllSchools(districtId);
        }

        [AllowAnonymous, HttpGet]
        public object GetInterestQuiz()
        {
            return repo.GetInterestQuiz();
        }

        [AllowAnonymous, HttpGet]
        public object GetEndorsements()
        {
            return repo.GetEndorsements();
        }

        [AllowAnonymous, HttpGet]
        public object GetSchoolCourses(int schoolId, int endorsementId, int endorsementOptionId)
        {
            return repo.GetSchoolCourses(schoolId, endorsementId, endorsementOptionId);
        }
        #endregion

        #region Course Wizard

        /// <summary>
        /// Builds one wizard category. It fetches the category's parent courses, attaches each
        /// parent's child courses, and returns the list keyed by coreContentCategoryId. Every child
        /// course found is also appended to allChildCourses, so the caller's list grows across
        /// calls. grades, excludePrereqs and onlyAdvancedCourses are passed straight to the
        /// repository query.
        /// </summary>
        private KeyValuePair<int, List<ScheduleWizardResult>> GetScheduleWizardResults(ref List<GetCoursesForScheduleWizard_Result> allChildCourses, int schoolId, int coreContentCategoryId, string grades, bool excludePrereqs, bool onlyAdvancedCourses)
        {
            //Get list of parent courses.
            var parentCourses = this.repo.GetCoursesForScheduleWizard(schoolId, coreContentCategoryId, grades, excludePrereqs, onlyAdvancedCourses);

            //List containing the parent courses and their child courses.
            var parentChildCoursesResult = new List<ScheduleWizardResult>();

            // Ids of every course that turned up as a child in this category; after the loop,
            // these courses are dropped from the parent level.
            List<int> childCourseToRemoveFromMainList = new List<int>();

            // Example: parents A (id 10, child link 5) and B (id 12, no link). If GetChildCourses
            // for 5 returns course 12, A gets ChildCourses [12] and B is removed after the loop,
            // so course 12 appears only under A. The removal covers only this category.
            foreach (var parentCourse in parentCourses)
            {
                //Instantiate ScheduleWizardResult object
                var childCoursesResult = new ScheduleWizardResult();

                //SET parent course by assigning the iteration object
                childCoursesResult.ParentCourse = parentCourse;

                // ChildCourseCourseId is the value handed to GetChildCourses to find the child
                // group; parents without it keep ChildCourses null.
                if (parentCourse.ChildCourseCourseId != null)
                {
                    //GET CHILD Courses
                    //Send the school id, parent course id and the core content category id of the current parent course in the loop.
                    var childCourses = this.repo.GetChildCourses(schoolId, parentCourse.ChildCourseCourseId.Value, coreContentCategoryId);

                    // When no children come back, the else branch clears ChildCourseCourseId, so
                    // the parent is returned as a plain course with ChildCourses null.
                    if (childCourses.Count > 0)
                    {
                        //Store the child course id's in childCourseToRemoveFromMainList
                        //With this list we will remove the child courses from the parent courses
                        //So that we get unique lists of courses.
                        childCourses.ForEach(childCourse => childCourseToRemoveFromMainList.Add(childCourse.CourseId.Value));

                        //SET the current parent course's child course list to the result of 
                        //GetChildCourses call
                        childCoursesResult.ChildCourses = childCourses;

                        // The list is shared with every other category that GetCoursesForWizard
                        // builds.
                        allChildCourses.AddRange(childCourses);
                    }
                    else
                    {
                        //if there no child courses then set parent course's child course id
                        //to null
                        parentCourse.ChildCourseCourseId = null;
                    }


                }
                //ADD item to the list
                parentChildCoursesResult.Add(childCoursesResult);
            }

            //Remove the child courses from the main list
            //So that we can have the unique list of courses shown in the wizard.
            parentChildCoursesResult.RemoveAll(x => childCourseToRemoveFromMainList.Contains(x.ParentCourse.CourseId.Value));


            // The category id key lets each list be matched to its category in the combined
            // response.
            return new KeyValuePair<int, List<ScheduleWizardResult>>(coreContentCategoryId, parentChildCoursesResult);
        }

        /// <summary>
        /// One wizard entry: a parent course and the child courses grouped under it. ChildCourses
        /// stays null when there are none.
        /// </summary>
        public class ScheduleWizardResult
        {
            public GetCoursesForScheduleWizard_Result ParentCourse { get; set; }
            public List<GetCoursesForScheduleWizard_Result> ChildCourses { get; set; }
        }

        /// <summary>
        /// Builds a Social Studies entry whose parent is a course record fixed in code, carrying
        /// the given courseId, rather than a repository row; only its children come from
        /// GetChildCourses.
        /// </summary>
        private ScheduleWizardResult GetWorldHistory(int schoolId, int courseId, int coreContentCategoryId)
        {
            var worldHistory = new ScheduleWizardResult() { ParentCourse = new GetCoursesForScheduleWizard_Result() { CourseId = courseId, IsAdvanced = false, Name = "World History", Description = "Study pivotal people and events that have happened over the course of time across the world to influence power, culture, governance and relationships." } };
            var childCourses = this.repo.GetChildCourses(schoolId, courseId, coreContentCategoryId);
            // An empty child list leaves ChildCourses null, the same shape
            // GetScheduleWizardResults produces.
            if (childCourses.Count > 0)
            {
                worldHistory.ChildCourses = childCourses;
            }
            return worldHistory;
        }

        /// <summary>
        /// Built the same way as GetWorldHistory with a different fixed name and description.
        /// Unlike GetScheduleWizardResults, its children are not added to a shared list, and no
        /// parent is removed.
        /// </summary>
        private ScheduleWizardResult GetWorldGeography(int schoolId, int courseId, int coreContentCategoryId)
        {
            var worldGeography = new ScheduleWizardResult() { ParentCourse = new GetCoursesForScheduleWizard_Result() { CourseId = courseId, IsAdvanced = false, Name = "World Geography", Description = "Learn about different land, people, cultures, history and countries across the globe." } };
            var childCourses = this.repo.GetChildCourses(schoolId, courseId, coreContentCategoryId);
            if (childCourses.Count > 0)
            {
                worldGeography.ChildCourses = childCourses;
            }
            return worldGeography;
        }

        /// <summary>
        /// Returns a pair. Its Key holds the wizard categories in a fixed order, each keyed by
        /// category id; its Value holds the school's content-course groups from
        /// GetContentCourseResults. English, Mathematics and Science ask only for advanced courses;
        /// Languages Other Than English and Career courses exclude prerequisites; Personal
        /// Financial Literacy uses neither filter.
        /// </summary>
        [AllowAnonymous, HttpGet]
        public object GetCoursesForWizard(int schoolId)
        {
            //Final result
            List<KeyValuePair<int, List<ScheduleWizardResult>>> finalResult = new List<KeyValuePair<int, List<ScheduleWizardResult>>>();

            // Collects child courses across all the GetScheduleWizardResults calls below.
            List<GetCoursesForScheduleWizard_Result> allChildCourses = new List<GetCoursesForScheduleWizard_Result>();

            //English Courses
            finalResult.Add(GetScheduleWizardResults(ref allChildCourses, schoolId, 1, "1,2,3,4", false, true));

            //Mathematics Courses
            finalResult.Add(GetScheduleWizardResults(ref allChildCourses, schoolId, 3, "1,2,3,4", false, true));

            //Social Studies Courses
            var socialStudies = new List<ScheduleWizardResult>();
            socialStudies.Add(GetWorldHistory(schoolId, 67, 2));
            socialStudies.Add(GetWorldGeography(schoolId, 63, 2));
            // Social Studies is assembled from the two fixed entries instead of a repository
            // query, but it is keyed by category id like the others, so it has the same shape.
            finalResult.Add(new KeyValuePair<int, List<ScheduleWizardResult>>(2, socialStudies));

            //Science Courses
            finalResult.Add(GetScheduleWizardResults(ref allChildCourses, schoolId, 4, "1,2,3,4", false, true));

            //Languages Other Than English Courses
            finalResult.Add(GetScheduleWizardResults(ref allChildCourses, schoolId, 6, "1,2,3,4", true, false));

            //Careers and Technical Education Courses
            finalResult.Add(GetScheduleWizardResults(ref allChildCourses, schoolId, 8, "1,2,3,4", true, false));

            //Personal Financial Literacy and Economics Courses
            finalResult.Add(GetScheduleWizardResults(ref allChildCourses, schoolId, 5, "1,2,3,4", false, false));
            
            // GetContentCourseResults fills this list the same way allChildCourses is filled; only
            // the grouped results go into the response.
            var allChildContentCourses = new List<GetContentCourses_Result>();
            var contentCourseResults = GetContentCourseResults(ref allChildContentCourses, schoolId);            

            // The content-course groups are keyed by a (category id, category name) pair, whereas
            // the wizard categories are keyed by id alone.
            return new KeyValuePair<List<KeyValuePair<int, List<ScheduleWizardResult>>>, List<KeyValuePair<KeyValuePair<int, string>, List<ContentCourseResult>>>>(finalResult, contentCourseResults);
        }

        /// <summary>
        /// Stamps the click with the server's local time and copies the current DNN user's id,
        /// username and email into it; callers pass the record to the repository to store.
        /// </summary>
        private UserClick GetUserClick(string whatUserClicked)
        {
            return new UserClick() { DateClicked = DateTime.Now, WhatUserClicked = whatUserClicked, UserID = this.UserInfo.UserID, UserName = this.UserInfo.Username, UserEmail = this.UserInfo.Email };
        }

        /// <summary>
        /// The same repository call that looks up the requirements also receives a "Finished Course
        /// Wizard" click to record.
        /// </summary>
        [AllowAnonymous, HttpGet]
        public object GetGradRequirementsForWizard(int schoolId)
        {
            //Track the user's click
            return repo.GetGradRequirementsForWizard(schoolId, GetUserClick("Finished Course Wizard"));
        }

        #endregion

        /// <summary>
        /// Records a "Finished Interest Quiz" click and returns true whenever AddUserClick returns
        /// without throwing.
        /// </summary>
        [AllowAnonymous, HttpGet]
        public bool FinishedInterestQuiz()
        {
            //Track the user's click
            repo.AddUserClick(GetUserClick("Finished Interest Quiz"));
            return true;
        }

        [AllowAnonymous, HttpGet]
        public object GetUserClicks()
        {
            // The action attribute allows anonymous callers, so this role check is the only gate.
            // Superusers and members of Administrators pass, and everyone else gets 401
            // Unauthorized.
            if (!this.UserInfo.IsSuperUser && !this.UserInfo.IsInRole("Administrators"))
            {
                throw new HttpResponseException(System.Net.HttpStatusCode.Unauthorized);
            }

            return repo.GetUserClicks();
        }

        #region ContentCourses

        /// <summary>
        /// Content-course counterpart of ScheduleWizardResult, holding GetContentCourses_Result
        /// rows.
        /// </summary>
        public class ContentCourseResult
        {
            public GetContentCourses_Result ParentCourse { get; set; }
            public List<GetContentCourses_Result> ChildCourses { get; set; }
        }

        /// <summary>
        /// Applies the same parent/child grouping as GetScheduleWizardResults to every core content
        /// category the repository lists for the school. It returns one group per category, keyed
        /// by that category's (id, name) pair. Child ids are collected per category, so a course is
        /// removed only from the parent level of the category where it appeared as a child.
        /// </summary>
        private List<KeyValuePair<KeyValuePair<int, string>, List<ContentCourseResult>>> GetContentCourseResults(ref List<GetContentCourses_Result> allChildCourses, int schoolId)
        {
            var finalResult = new List<KeyValuePair<KeyValuePair<int, string>, List<ContentCourseResult>>>();

            //Get the list of core content categories of the given school
            List<KeyValuePair<int, string>> coreContentCats = this.repo.GetCoreContentCategories(schoolId);

            foreach (var coreContentCat in coreContentCats)
            {
                var parentCourses = this.repo.GetContentCourses(schoolId, coreContentCat.Key);

                var parentChildCoursesResult = new List<ContentCourseResult>();

                List<int> childCourseToRemoveFromMainList = new List<int>();

                foreach (var parentCourse in parentCourses)
                {
                    var childCoursesResult = new ContentCourseResult();
                    childCoursesResult.ParentCourse = parentCourse;
                    if (parentCourse.ChildCourseCourseId != null)
                    {
                        var childCourses = this.repo.GetChildContentCourses(schoolId, parentCourse.ChildCourseCourseId.Value, coreContentCat.Key);
                        if (childCourses.Count > 0)
                        {
                            // Here CourseId is read directly, without .Value, unlike the wizard
                            // rows.
                            childCourses.ForEach(childCourse => childCourseToRemoveFromMainList.Add(childCourse.CourseId));
                            childCoursesResult.ChildCourses = childCourses;
                            allChildCourses.AddRange(childCourses);
                        }
                        else
                        {
                            // Clearing the link marks the parent as having no children, as
                            // GetScheduleWizardResults does.
                            parentCourse.ChildCourseCourseId = null;
                        }


                    }
                    parentChildCoursesResult.Add(childCoursesResult);
                }

                //Remove the child courses from the main list
                //So that we can have the unique list of courses shown in the wizard.
                parentChildCoursesResult.RemoveAll(x => childCourseToRemoveFromMainList.Contains(x.ParentCourse.CourseId));

                finalResult.Add(new KeyValuePair<KeyValuePair<int, string>, List<ContentCourseResult>>(coreContentCat, parentChildCoursesResult));
            }
            return finalResult;
        }

        /// <summary>
        /// Pairs each of the school's core content categories with its flat course list, without
        /// grouping courses into parents and children.
        /// </summary>
        private List<KeyValuePair<KeyValuePair<int, string>, List<GetContentCourses_Result>>> GetCoreContentCategoryCourses(int schoolId)
        {
            var finalResult = new List<KeyValuePair<KeyValuePair<int, string>, List<GetContentCourses_Result>>>();

            //Get the list of core content categories of the given school
            List<KeyValuePair<int, string>> coreContentCats = this.repo.GetCoreContentCategories(schoolId);

            foreach (var coreContentCat in coreContentCats)
            {
                finalResult.Add(new KeyValuePair<KeyValuePair<int, string>, List<GetContentCourses_Result>>(coreContentCat, this.repo.GetContentCourses(schoolId, coreContentCat.Key)));
            }
            return finalResult;
        }
        #endregion

        /// <summary>
        /// There are three outcomes. A profile SchoolId is resolved through GetSchool; an empty
        /// SchoolId gives a fixed school pair for superusers and Administrators; anyone else gets
        /// (-1, null).
        /// </summary>
        [AllowAnonymous, HttpGet]
        public KeyValuePair<int, string> GetStudentUserSchool()
        {
            if (string.IsNullOrEmpty(this.UserInfo.Profile["SchoolId"]))
            {
                if (this.UserInfo.IsSuperUser || this.UserInfo.IsInRole("Administrators"))
                {
                    return new KeyValuePair<int, string>(44, "Northfield Ninth Grade Center & Northfield");
                }
            }
            else
            {
                // Convert.ToInt32 throws FormatException if the stored SchoolId is not numeric.
                return this.repo.GetSchool(Convert.ToInt32(this.UserInfo.Profile["SchoolId"]));
            }

            return new KeyValuePair<int, string>(-1, null); 
        }

        /// <summary>
        /// Creates a DNN user from the posted StudentUser, stores the extra fields as profile
        /// properties, and signs the new user in on success. The result pairs a success flag with a
        /// message for the client.
        /// </summary>
        [AllowAnonymous, HttpPost]
        public KeyValuePair<bool, string> RegisterNewStudent(StudentUser user)
        {
            //Register new user using DNN extension functions.
            var userInfo = new UserInfo();

            //Set basic profile properties.
            userInfo.PortalID = 0; // Multi-Portal Installation. If the default portal is used, set to 0
            userInfo.IsSuperUser = false;
            userInfo.FirstName = user.FirstName;
            userInfo.LastName = user.LastName;
            userInfo.DisplayName = string.Format("{0} {1}", user.FirstName, user.LastName);
            userInfo.Email = user.Email;
            userInfo.Username = user.Username;

            // Set the membership and the password.
            userInfo.Membership = new DotNetNuke.Entities.Users.UserMembership(userInfo);
            userInfo.Membership.Password = user.Password;
            // The account is approved before creation so that the Success branch can log the user
            // in at once.
            userInfo.Membership.Approved = true;

            //Set custom profile properties.
            userInfo.Profile.SetProfileProperty("Newsletters", user.ReceiveNewsletter.ToString());
            userInfo.Profile.SetProfileProperty("TermsOfService", user.AcceptedTerms.ToString());
            userInfo.Profile.SetProfileProperty("DistrictId", user.DistrictId.ToString());
            userInfo.Profile.SetProfileProperty("UserType", user.UserType);

            //Create the user using the instance of the DotNetNuke user controller  
            var createStatus = DotNetNuke.Entities.Users.UserController.CreateUser(ref userInfo);

            // Three duplicate-user statuses share one message; any status not listed falls to
            // default and reports "Unknown error."
            switch (createStatus)
            {
                case UserCreateStatus.InvalidPassword:
                    return new KeyValuePair<bool, string>(false, "Invalid password. Password must be 7 characters in length.");
                case UserCreateStatus.DuplicateDisplayName:
                    return new KeyValuePair<bool, string>(false, "Duplicate display name.");
                case UserCreateStatus.DuplicateEmail:
                    return new KeyValuePair<bool, string>(false, "This email is taken.");
                case UserCreateStatus.UsernameAlreadyExists:
                case UserCreateStatus.UserAlreadyRegistered:
                case UserCreateStatus.DuplicateUserName:
                    return new KeyValuePair<bool, string>(false, "A username has already been created for this email.");
                case UserCreateStatus.UnexpectedError:
                    return new KeyValuePair<bool, string>(false, "An unexpected error has occured. Please try again.");
                // Only Success signs the user in, using the current portal's id and name from
                // PortalSettings.
                case UserCreateStatus.Success:
                    //Log in the user
                    DotNetNuke.Entities.Users.UserController.UserLogin(PortalSettings.PortalId, userInfo, PortalSettings.PortalName, null, true);
                    return new KeyValuePair<bool, string>(true, "User successfully created!");
                default:
                    return new KeyValuePair<bool, string>(false, "Unknown error.");
            }
        }

        #region Graduation Plan
        /// <summary>
        /// Uses the same user lookup as GetAllSchools, so a missing or non-numeric DistrictId
        /// queries with 0.
        /// </summary>
        [AllowAnonymous, HttpGet]
        public object GetSTEMRequiredCourses()
        {
            object result;
            Request.Properties.TryGetValue("MS_HttpContext", out result);

            var httpContext = (HttpContextWrapper)result;
            var user = (UserInfo)httpContext.Items["UserInfo"];

            int.TryParse(user.Profile["DistrictId"], out int districtId);

            return this.repo.GetSTEMRequiredCourses(districtId);
        }

        /// <summary>
        /// Passes a fixed 6 instead of the user's district; GetMultidisciplinaryRequiredCourses
        /// does the same.
        /// </summary>
        [AllowAnonymous, HttpGet]
        public object GetArtsAndHumanitiesRequiredCourses()
        {
            return this.repo.GetArtsAndHumanitiesRequiredCourses(6);
        }

        [AllowAnonymous, HttpGet]
        public object GetMultidisciplinaryRequiredCourses()
        {
            return this.repo.GetMultidisciplinaryRequiredCourses(6);
        }

        /// <summary>
        /// Wraps the client's HTML in a page with inlined CSS and a header, then converts it to PDF
        /// with Pechkin. The PDF is saved under ~/PdfOutput using the FileName the client chose,
        /// and is then either emailed or left for download. Returns the user's email when mailed,
        /// otherwise the relative path PdfOutput/FileName.
        /// </summary>
        [AllowAnonymous, HttpPost]
        public string DownloadPdfOutput(PdfOutput output)
        {
            try
            {
                object result;
                Request.Properties.TryGetValue("MS_HttpContext", out result);
                var httpContext = (HttpContextWrapper)result;
                var user = (UserInfo)httpContext.Items["UserInfo"];


                // int.Parse throws on a non-numeric SchoolId. The header holds the school name
                // (Value of the pair), the user's display name and today's short date.
                var school = this.repo.GetSchool(int.Parse(output.SchoolId));
                string header = string.Format("<div class='pull-left'><h4>{0} - {1}</h4></div><div class='pull-right'><h5>{2}</h5></div>", user.DisplayName, school.Value, DateTime.Now.ToShortDateString());
                // This is the path returned for download; it is built from the raw FileName, while
                // the file itself is written to savePath.
                string path = string.Format("PdfOutput/{0}", output.FileName);

                // The stylesheets are read from disk and inlined because the converter gets only
                // an HTML string. Under the CSS cascade, a later file overrides an earlier one for
                // rules of equal specificity, so this order matters. A file that cannot be read
                // yields null, which adds nothing to the string.
                string css = GetCss(System.Web.Hosting.HostingEnvironment.MapPath("~/portals/_default/default.css"));
                css += GetCss(System.Web.Hosting.HostingEnvironment.MapPath("~/portals/_default/skins/star-dodgerblue/bootstrap/css/bootstrap.css"));
                css += GetCss(System.Web.Hosting.HostingEnvironment.MapPath("~/portals/_default/skins/star-dodgerblue/skin.css"));
                css += GetCss(System.Web.Hosting.HostingEnvironment.MapPath("~/portals/0/portal.css"));
                css += GetCss(System.Web.Hosting.HostingEnvironment.MapPath("~/Portals/_default/Skins/Star-DodgerBlue/commonparts/WhiteHeader.css"));
                css += GetCss(System.Web.Hosting.HostingEnvironment.MapPath("~/Portals/_default/Containers/S16-Containers/container.css"));
                css += GetCss(System.Web.Hosting.HostingEnvironment.MapPath("~/Portals/_default/jalbelia.css"));

                output.Css = css;

                // The header comes first, then a horizontal rule, then the client's HTML.
                output.Html = string.Format("<html><head><style type=\"text/css\">{0}</style></head><body>{1}<br /><hr />{2}</body></html>", output.Css, header, output.Html);

                // Prefixes relative /portals/0/Images/ paths with the request's scheme, host and
                // port. The converter can then fetch the images over HTTP, since local content is
                // disallowed below.
                output.Html = output.Html.Replace("/portals/0/Images/", Request.RequestUri.GetLeftPart(UriPartial.Authority) + "/portals/0/Images/");

                // A new converter is created for each request with default global settings.
                var globalConfig = new Pechkin.GlobalConfig();
                var pechkin = Pechkin.Factory.Create(globalConfig);

                //Convert HTML String to Byte Array PDF
                var pdfContent = pechkin.Convert(new Pechkin.ObjectConfig().SetPrintBackground(true).SetAllowLocalContent(false).SetLoadImages(true).SetScreenMediaType(true).SetCreateExternalLinks(true), output.Html);

                //Save PDF to physical location
                string pdfFolder = Path.GetFullPath(System.Web.Hosting.HostingEnvironment.MapPath("~/PdfOutput")).TrimEnd(Path.DirectorySeparatorChar);
                // FileName is resolved to a full path that must stay inside the PdfOutput folder.
                // For example, "plan.pdf" resolves to the folder plus plan.pdf and passes, while
                // "..\x.pdf" resolves beside the folder and fails. A null or empty name resolves
                // to the folder itself, which lacks the trailing separator and also fails.
                string savePath = Path.GetFullPath(Path.Combine(pdfFolder, output.FileName ?? string.Empty));
                if (!savePath.StartsWith(pdfFolder + Path.DirectorySeparatorChar, StringComparison.OrdinalIgnoreCase))
                {
                    throw new ArgumentException("Invalid file name.", "output");
                }
                // FileMode.Create overwrites any existing file with the same name.
                FileStream f = new FileStream(savePath, FileMode.Create);
                f.Write(pdfContent, 0, pdfContent.Length);
                f.Close();

                //Send PDF to email
                if (output.EmailPdf && user.Email != null)
                {
                    // This branch runs only when EmailPdf is set and the user has an email;
                    // otherwise the click is logged as a download and the path is returned.
                    this.repo.AddUserClick(this.GetUserClick("Email PDF"));
                    List<Attachment> listAttachments = new List<Attachment>();
                    // The attachment reads the file just written at savePath.
                    Attachment myAttachment = new Attachment(savePath);
                    listAttachments.Add(myAttachment);

                    DotNetNuke.Services.Mail.Mail.SendEmail("ScheduleOutput@planner.example",
                                                            "ScheduleOutput@planner.example",
                                                            user.Email,
                                                            "Your MapMyGrad Schedule Output!",
                                                            "Nice work! Here's a map of your Texas Grad Plan and remember, this is not a forever decision. Talk with your parent, counselor or teacher about the details!",
                                                            listAttachments);

                    return user.Email;
                }
                else
                {
                    this.repo.AddUserClick(this.GetUserClick("Download PDF"));
                }


                return path;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Returns a file's text, or null if it cannot be read. The error goes only to the console,
        /// so DownloadPdfOutput carries on without that stylesheet.
        /// </summary>
        private string GetCss(string filepath)
        {
            string fileText = null;

            try
            {
                using (StreamReader sr = new StreamReader(filepath))
                {
                    fileText = sr.ReadToEnd();
                }
            }
            catch (Exception e)
            {
                Console.WriteLine("The file could not be read:");
                Console.WriteLine(e.Message);
            }

            return fileText;
        }

        #endregion

    }
}
