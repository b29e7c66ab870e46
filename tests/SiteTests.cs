/*
 * Integration tests that start the stub site as a child process, seed its SQLite database,
 * register one student, and then drive the site's data API over HTTP. Site is an xUnit class
 * fixture, built once before the tests in SiteTests and disposed after them, so every test shares
 * one server, one client and one registered student. Replies are compared as raw JSON strings, and
 * side effects are checked by reading the click log in the database and files the site writes
 * under the stubs folder.
 */
using jalbeLia.Data.Models;
using Mono.Data.Sqlite;
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Threading;
using Xunit;

namespace jalbeLia.Tests
{
    // The site that stubs/serve starts on a port of its own, with a student of district 900 registered and signed in.
    public class Site : IDisposable
    {
        /// <summary>
        /// Climbs four levels up from the test binary folder; the database path and the PdfOutput
        /// and Mail checks all hang off it.
        /// </summary>
        public static readonly string Folder = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../../../stubs"));
        /// <summary>
        /// The trailing slash makes "GetAllSchools" resolve to .../API/Data/GetAllSchools, while
        /// "/" resolves to the site root; the port must match the PORT given to serve.
        /// </summary>
        public readonly HttpClient Client = new HttpClient { BaseAddress = new Uri("http://127.0.0.1:8093/DesktopModules/repo/API/Data/") };
        /// <summary>
        /// A fresh username per run keeps repeated runs against the same database from colliding.
        /// </summary>
        public readonly StudentUser Student = new StudentUser { Username = "s" + Guid.NewGuid().ToString("N"), Password = "secret1", DistrictId = 900 };
        public readonly string Registered;
        private readonly Process serve;

        public Site()
        {
            // exec replaces the shell with serve, so serve.Id is the server's own process, which
            // Dispose signals.
            var start = new ProcessStartInfo("bash", "-c 'exec ./serve >" + Path.GetTempPath() + "serve.log 2>&1'") { WorkingDirectory = Folder, UseShellExecute = false };
            start.EnvironmentVariables["PORT"] = "8093";
            serve = Process.Start(start);
            //Showing the portal page starts the module, as in DNN.
            for (int tries = 0; tries < 180; tries++)
            {
                try
                {
                    // Blocking on .Result wraps connection failures in AggregateException, which
                    // is swallowed so polling continues.
                    if (Client.GetAsync("/").Result.IsSuccessStatusCode) break;
                }
                catch (AggregateException)
                {
                }
                // At most 180 one-second waits, about three minutes; after that the constructor
                // goes on regardless and later calls fail.
                Thread.Sleep(1000);
            }
            // INSERT OR IGNORE lets seeding rerun on the same database; the last row is added only
            // if an Endorsements row named STEM exists.
            Sql(@"INSERT OR IGNORE INTO Districts VALUES (900, 'Test District');
                INSERT OR IGNORE INTO Schools VALUES (900, 900, 'Test School');
                INSERT OR IGNORE INTO Courses (Id, CoreContentCategoryId, Name) VALUES (900, 4, 'Test Science');
                INSERT OR IGNORE INTO RequiredCourses SELECT 900, Id, 900 FROM Endorsements WHERE Name = 'STEM';");
            Student.Email = Student.Username + "@example.com";
            // Email is set first because registration needs it; the raw reply is kept for the
            // first test to check.
            Registered = Answer("RegisterNewStudent", Student);
        }

        public object Sql(string text, params object[] values)
        {
            using (var connection = new SqliteConnection("Data Source=" + Folder + "/App_Data/jalbeLia.db"))
            using (var command = new SqliteCommand(text, connection))
            {
                for (int i = 0; i < values.Length; i++) command.Parameters.AddWithValue("@" + i, values[i]);
                connection.Open();
                return command.ExecuteScalar();
            }
        }

        public string Answer(string action, object value)
        {
            // Returns the body whatever the status code, so refusals can be checked as text.
            return Client.PostAsJsonAsync(action, value).Result.Content.ReadAsStringAsync().Result;
        }

        public string Get(string action)
        {
            // GetStringAsync throws on a non-success status, surfacing here as AggregateException.
            return Client.GetStringAsync(action).Result;
        }

        public void Dispose()
        {
            // Waits for kill itself, then up to 30 seconds for the server to exit.
            Process.Start("kill", "-TERM " + serve.Id).WaitForExit();
            serve.WaitForExit(30000);
        }
    }

    public class SiteTests : IClassFixture<Site>
    {
        private readonly Site site;

        public SiteTests(Site site)
        {
            this.site = site;
        }

        private string Plan(string fileName, bool emailPdf)
        {
            return site.Answer("DownloadPdfOutput", new PdfOutput { SchoolId = "900", FileName = fileName, Html = "<h1>My plan</h1>", EmailPdf = emailPdf });
        }

        private bool Clicked(string what)
        {
            // SQLite returns COUNT(*) as a 64-bit integer, hence the cast to long.
            return (long)site.Sql("SELECT COUNT(*) FROM UserClicks WHERE WhatUserClicked = @0 AND UserName = @1", what, site.Student.Username) > 0;
        }

        [Fact]
        public void RegisterNewStudentSignsInTheStudentOrSaysWhyNot()
        {
            Assert.Equal("{\"Key\":true,\"Value\":\"User successfully created!\"}", site.Registered);
            Assert.Equal("[{\"Key\":900,\"Value\":\"Test School\"}]", site.Get("GetAllSchools"));
            Assert.Contains("\"CourseId\":900,\"Name\":\"Test Science\"", site.Get("GetSTEMRequiredCourses"));

            // Each step changes one field so that only one registration check can fail: same
            // username, then same email, then a short password.
            var other = new StudentUser { Username = site.Student.Username, Email = "other@example.com", Password = "secret1" };
            Assert.Contains("A username has already been created for this email.", site.Answer("RegisterNewStudent", other));
            other.Username += "other";
            other.Email = site.Student.Email;
            Assert.Contains("This email is taken.", site.Answer("RegisterNewStudent", other));
            other.Email = "other@example.com";
            other.Password = "short";
            Assert.Contains("Invalid password.", site.Answer("RegisterNewStudent", other));
        }

        [Fact]
        public void DownloadPdfOutputSavesThePdf()
        {
            string name = Guid.NewGuid().ToString("N") + ".pdf";
            Assert.Equal("\"PdfOutput/" + name + "\"", Plan(name, false));
            Assert.StartsWith("%PDF", File.ReadAllText(Path.Combine(Site.Folder, "PdfOutput", name)));
            Assert.True(Clicked("Download PDF"));
        }

        [Fact]
        public void DownloadPdfOutputMailsThePdfToTheStudent()
        {
            string name = Guid.NewGuid().ToString("N") + ".pdf", mail = Path.Combine(Site.Folder, "Mail");
            var before = Directory.GetFiles(mail);
            Assert.Equal("\"" + site.Student.Email + "\"", Plan(name, true));
            // Single fails unless exactly one new mail file appeared since the snapshot.
            string message = File.ReadAllText(Directory.GetFiles(mail).Except(before).Single());
            Assert.Contains("To: " + site.Student.Email, message);
            Assert.Contains("filename=" + name, message);
            Assert.True(Clicked("Email PDF"));
        }

        [Fact]
        public void DownloadPdfOutputRefusesAFileNameOutsidePdfOutput()
        {
            string name = Guid.NewGuid().ToString("N") + ".pdf";
            Assert.Contains("Invalid file name.", Plan("../" + name, false));
            // Verifies nothing was written one folder above PdfOutput, where "../" would have
            // placed it.
            Assert.False(File.Exists(Path.Combine(Site.Folder, name)));
        }
    }
}
