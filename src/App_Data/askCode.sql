-- Schema and seed of the site's database; the start makes App_Data/site.db from it when missing.
CREATE TABLE Posts (PostId INTEGER PRIMARY KEY AUTOINCREMENT, CatId INTEGER NOT NULL, PostTitle TEXT, PostUsername TEXT,
  PostDateTime TEXT, CommentCount INTEGER NOT NULL, ViewCount INTEGER NOT NULL, VoteCount INTEGER NOT NULL, Tags TEXT);
CREATE TABLE Comments (CommentId INTEGER PRIMARY KEY AUTOINCREMENT, PostId INTEGER NOT NULL, CommentUsername TEXT,
  CommentDateTime TEXT, CommentMessage TEXT, CommentFile TEXT, VoteCount INTEGER NOT NULL, AnswerStatus INTEGER NOT NULL);
CREATE TABLE Categories (CatId INTEGER PRIMARY KEY AUTOINCREMENT, CatName TEXT, PostCount INTEGER NOT NULL);
CREATE TABLE Users (Username TEXT PRIMARY KEY, Password TEXT, UserFile TEXT);
CREATE TABLE Tags (TagId INTEGER PRIMARY KEY AUTOINCREMENT, TagName TEXT);
CREATE TABLE PostViewVotes (Id INTEGER PRIMARY KEY AUTOINCREMENT, PostId INTEGER NOT NULL, ViewUserId TEXT, VoteUserId TEXT);
CREATE TABLE CommentVotes (Id INTEGER PRIMARY KEY AUTOINCREMENT, CommentId INTEGER NOT NULL, CommentUserId TEXT);

INSERT INTO Users (Username, Password) VALUES ('alice', 'alice123'), ('bob', 'bob123'), ('carol', 'carol123'), ('dave', 'dave123');
INSERT INTO Categories (CatName, PostCount) VALUES ('C#', 0), ('C++/C', 0), ('Java', 0), ('Python', 0);
INSERT INTO Tags (TagName) VALUES ('java'), ('javascript'), ('linq'), ('pointers');
