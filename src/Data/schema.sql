CREATE TABLE Districts (Id INTEGER PRIMARY KEY, Name TEXT NOT NULL);
CREATE TABLE Schools (Id INTEGER PRIMARY KEY, DistrictId INTEGER NOT NULL, Name TEXT NOT NULL);
CREATE TABLE CoreContentCategories (Id INTEGER PRIMARY KEY, Name TEXT NOT NULL);
CREATE TABLE Courses (Id INTEGER PRIMARY KEY, CoreContentCategoryId INTEGER NOT NULL, Name TEXT NOT NULL,
    Description TEXT, IsAdvanced BOOLEAN NOT NULL DEFAULT 0, HasPrerequisites BOOLEAN NOT NULL DEFAULT 0);
-- One row for each grade year (1 to 4) in which a school offers a course.
CREATE TABLE SchoolCourses (SchoolId INTEGER NOT NULL, CourseId INTEGER NOT NULL,
    Grade INTEGER NOT NULL, PRIMARY KEY (SchoolId, CourseId, Grade));
CREATE TABLE ChildCourses (CourseId INTEGER NOT NULL, ChildCourseId INTEGER NOT NULL,
    PRIMARY KEY (CourseId, ChildCourseId));
CREATE TABLE Endorsements (Id INTEGER PRIMARY KEY, Name TEXT NOT NULL UNIQUE);
CREATE TABLE EndorsementOptions (Id INTEGER PRIMARY KEY, EndorsementId INTEGER NOT NULL, Name TEXT NOT NULL);
CREATE TABLE EndorsementOptionCourses (EndorsementOptionId INTEGER NOT NULL,
    CourseId INTEGER NOT NULL, PRIMARY KEY (EndorsementOptionId, CourseId));
CREATE TABLE RequiredCourses (DistrictId INTEGER NOT NULL, EndorsementId INTEGER NOT NULL,
    CourseId INTEGER NOT NULL, PRIMARY KEY (DistrictId, EndorsementId, CourseId));
CREATE TABLE InterestQuizQuestions (Id INTEGER PRIMARY KEY, EndorsementId INTEGER NOT NULL, Question TEXT NOT NULL);
CREATE TABLE GradRequirements (SchoolId INTEGER NOT NULL, CoreContentCategoryId INTEGER NOT NULL,
    Credits NUMERIC NOT NULL, PRIMARY KEY (SchoolId, CoreContentCategoryId));
CREATE TABLE UserClicks (Id INTEGER PRIMARY KEY, DateClicked DATETIME NOT NULL, WhatUserClicked TEXT NOT NULL, UserID INTEGER NOT NULL,
    UserName TEXT, UserEmail TEXT);

INSERT INTO CoreContentCategories (Id, Name) VALUES (1, 'English'), (2, 'Social Studies'), (3, 'Mathematics'), (4, 'Science'),
    (5, 'Personal Financial Literacy and Economics'), (6, 'Languages Other Than English'), (8, 'Careers and Technical Education');
INSERT INTO Endorsements (Name) VALUES ('STEM'), ('Arts and Humanities'), ('Multidisciplinary Studies');
