/*
 * Runs a question-and-answer site: it lists posts by a chosen filter or sort order, shows a post
 * with its comments, and lets the signed-in user add, edit, delete, vote on and mark answers. Most
 * actions read the signed-in name from Session["username"] and query the Entity Framework context
 * cx directly; hr is called only to save a new post and to edit a comment. SearchOnBasis is the
 * shared query, and it stores its criterion and search text in session so PostsPages can rerun the
 * same query for another page. Counters on Category and Post are kept by hand, so each action that
 * adds or removes rows also updates the matching counter.
 */
using AskCode.Models;
using PagedList;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.Mvc;
using System.Data;
using System.Data.Entity;

namespace AskCode.Controllers
{
    public class HomeController : Controller
    {
        // GET: /Home/
        IHomeRepository hr;
        /// <summary>
        /// The concrete HomeRepository is stored through the IHomeRepository interface; only
        /// AddPost (save) and Editted (Edit) use it.
        /// </summary>
        public HomeController(HomeRepository h)
        {
            hr = h;
        }
        /// <summary>
        /// Backed by session so the criterion last passed to SearchOnBasis survives between
        /// requests; PostsPages reads it back to page the same list.
        /// </summary>
        string type { get { return (string)Session["type"]; } set { Session["type"] = value; } }
        /// <summary>
        /// One context per controller instance, released in the Dispose override at the end of the
        /// class.
        /// </summary>
        askCodeDataEntities4 cx =new askCodeDataEntities4();
        public ActionResult Index()
        {
            // An empty Type matches no named branch in SearchOnBasis, so the home page shows the
            // "Most Popular" list, ordered by CommentCount.
            return RedirectToAction("AllPosts",new {Type=""});
        }
        //Shows all the posts by category
        public ActionResult CategoryPage(string category)
        {
            // Reuses the AllPostsAjax view and shows only the first page, with 40 posts per page
            // instead of 6.
            List<Post> lp=SearchOnBasis("category", category);
        return View("AllPostsAjax", lp.ToPagedList(1, 40));
        }
        //Implements pagination and alters the result of partitioned view
        public ActionResult PostsPages(int page)
        {
            // Reruns the stored query with the stored search text; with 6 per page, page 2 shows
            // posts 7 to 12 of the same ordering.
            return View(SearchOnBasis(type, (string)Session["content"]).ToPagedList(page, 6));
        }
        //Shows list of all posts according to the selected criteria by the call the other function and call returned value to paging class
        public ActionResult AllPosts(string Type)
        {
            // Only a search reads the Search request value; every other criterion passes null,
            // which SearchOnBasis also stores as the session content.
            if (Type == "Search Result")
                return View(SearchOnBasis(Type, Request["Search"]).ToPagedList(1,6));
            else
                 return View(SearchOnBasis(Type, null).ToPagedList(1,6));
        }
        /// <summary>
        /// Same selection as AllPosts, rendered with the AllPostsAjax view.
        /// </summary>
        public ActionResult AllPostsAjax(string Type)
        {
            if (Type == "Search Result")
                return View(SearchOnBasis(Type, Request["Search"]).ToPagedList(1,6));
            else
                 return View(SearchOnBasis(Type, null).ToPagedList(1,6));
        }
        //Loads user profile for modification like image and name
        public ActionResult UserProfile()
        {
            return View();
        }
        //to display new post page
        public ActionResult NewPost()
        {
            return View();
        }
        //Displays all the content related to the logged in user
        public ActionResult MyPosts()
        {
            // Requires a signed-in user: when Session["username"] is null, ToString throws before
            // any query runs.
            string user = Session["username"].ToString();
            // Trims the stored name so trailing spaces in the column don't stop it from matching
            // the session name.
            List<Post> lp = cx.Posts.Where(x => x.PostUsername.Trim() == user).ToList();
            return View(lp);
        }
        //Returns the object from db to be updated
        public ActionResult EditPost(int id)
        {
            // First throws when no post has this id; the model is the first comment the query
            // returns, which is where AddPost stores the post's own text.
            Post p = cx.Posts.First(it => it.PostId == id);
            Comment c = cx.Comments.First(x => x.PostId == id);
            ViewBag.PostTitle = p.PostTitle;
            return View(c);
        }
        //passes the obj to repo to perform the update
        public ActionResult Editted(Comment c)
        {
            string user = Session["username"].ToString();
            // The result is discarded; the call only serves to throw when the comment doesn't
            // exist or wasn't written by the current user, stopping the edit before hr.Edit.
            cx.Comments.First(x => x.CommentId == c.CommentId && x.CommentUsername.Trim() == user);
            // The edited comment is passed on with an empty attachment list.
            c.CommentFile = "";
            hr.Edit(c);
            return RedirectToAction("MyPosts");
        }
        public ActionResult DeletePost(int id)
        {
            string user = Session["username"].ToString();
            // Only the owner's post is found; for anyone else First throws and nothing is deleted.
            Post p = cx.Posts.First(it => it.PostId == id && it.PostUsername.Trim() == user);

            // Keeps the category's PostCount in step with the post being removed; AddPost raises
            // the same counter.
            Category ca = cx.Categories.First(x => x.CatId == p.CatId);
            ca.PostCount -= 1;
            cx.Entry(ca).State = EntityState.Modified;

            // Each comment's votes are removed before the comment itself, and all removals are
            // committed together by the single SaveChanges below.
            IQueryable<Comment> comments = cx.Comments.Where(x => x.PostId == id);

            foreach (var c in comments)
            {
                foreach (var e in cx.CommentVotes.Where(x => x.CommentId == c.CommentId))
                    cx.CommentVotes.Remove(e);
                cx.Comments.Remove(c);
            }


            // View and vote rows for the post go too, then the post, so no dependent rows point at
            // a removed post when changes are saved.
            IQueryable<PostViewVote> pv = cx.PostViewVotes.Where(x => x.PostId == id);
            foreach (var e in pv)
                cx.PostViewVotes.Remove(e);
            cx.Posts.Remove(p);
            cx.SaveChanges();
            // Session["Login"] carries a status word to the next page.
            Session["Login"] = "Deleted";
            return RedirectToAction("MyPosts");
        }
        public ActionResult EdittedPost(Comment c)
        {
            string user = Session["username"].ToString();
            // Lookup by id plus author doubles as the ownership check; only the message is copied,
            // so other posted fields of c are ignored.
            Comment co = cx.Comments.First(x => x.CommentId == c.CommentId && x.CommentUsername.Trim() == user);
            co.CommentMessage = c.CommentMessage;
            cx.Entry(co).State = EntityState.Modified;
            try
            {
                cx.SaveChanges();
            }
            catch (System.Data.Entity.Validation.DbEntityValidationException dbEx)
            {
                // Each error overwrites Session["eo"], so only the last one is kept; the action
                // still reports "Editted" and redirects.
                foreach (var validationErrors in dbEx.EntityValidationErrors)
                {
                    foreach (var validationError in validationErrors.ValidationErrors)
                    {
                        Session["eo"] = "Property: " + validationError.PropertyName + " Error: {1}" + validationError.ErrorMessage;
                    }
                }
            }
            Session["Login"] = "Editted";
            return RedirectToAction("MyPosts");
        }
        
        //Gets the Post page content from textbox and adds to the repository
        [HttpPost]
        public ActionResult AddPost()
        {
            string title = Request["title"];
            string category = Request["category"];
            string postcomment = Request["post"];
            string tags = Request["tags"];
            // The category must exist under exactly this name, or First throws; its PostCount is
            // raised and saved before the post itself is created.
            Category ca = cx.Categories.First(x => x.CatName == category);
            ca.PostCount += 1;
            cx.Entry(ca).State = EntityState.Modified;
            cx.SaveChanges();
            Post p = new Post();
            p.CatId = ca.CatId;
            p.PostTitle = title;
            p.PostUsername = Session["username"].ToString();
            p.PostDateTime = DateTime.Now.ToString();
            // CommentCount starts at 0 even though the post text is stored as a comment, so a post
            // with no replies falls under the "UnAnswered" filter.
            p.CommentCount = 0;
            p.ViewCount = 0;
            p.VoteCount = 0;
            p.Tags = tags;
            // The body comment is linked through p.PostId read after hr.save, so the post needs
            // its key by then.
            hr.save(p);
            // The post's text becomes its first comment, with the same author and timestamp string
            // as the post.
            Comment c = new Comment();
            c.PostId = p.PostId;
            c.CommentUsername = p.PostUsername;
            c.CommentDateTime = p.PostDateTime;
            c.CommentMessage = postcomment;
            c.CommentFile = "";
            try
            {
                for (int i = 0; i < Request.Files.Count; i++)
                {
                    HttpPostedFileBase file = Request.Files[i];
                    string fileName = System.IO.Path.GetFileName(file.FileName);
                    // Keeps the base name and puts a new GUID before the original extension:
                    // "report.pdf" becomes "report.<32 hex digits>.pdf", so uploads with the same
                    // name don't overwrite each other.
                    fileName = System.IO.Path.ChangeExtension(fileName, Guid.NewGuid().ToString("N") + System.IO.Path.GetExtension(fileName));
                    file.SaveAs((Server.MapPath("~/Files/" + fileName)));
                    // Attachments are kept as one comma-separated string with a trailing comma,
                    // for example "a.<guid>.png,b.<guid>.pdf,".
                    c.CommentFile += fileName + ",";
                }
            }
            catch (Exception) { }
            cx.Entry(p).State = EntityState.Modified;
            cx.Comments.Add(c);
            cx.SaveChanges();
            return RedirectToAction("Index", "Home");
        }
        //Returns the post login with all the comments
        public ActionResult Post(int id)
        {
            // First throws for an unknown id. Further down, views are counted once per user
            // through a PostViewVote row holding that user in ViewUserId.
            Post p = cx.Posts.First(x => x.PostId == id);
            ViewBag.PostTitle = p.PostTitle;
            ViewBag.Post = p;
            List<PostViewVote> lp = cx.PostViewVotes.Where(x => x.PostId == p.PostId).ToList();
            try
            {
            bool status=true;
            // For a visitor who is not signed in, ToString on the null session value throws
            // NullReferenceException, which the catch below swallows, so nothing is counted but
            // the comments are still shown.
            string u = Session["username"].ToString();
            foreach(PostViewVote e in lp)
            {
                if (e.PostId == p.PostId && u == e.ViewUserId.Trim())
                    { status=false; break; }
            }
            // The new view row is saved first, then the counter; e.g. ViewCount 10 becomes 11 on a
            // user's first visit and stays 11 on later ones.
            if (status)
            {
                PostViewVote pv = new PostViewVote();
                pv.PostId = p.PostId;
                pv.ViewUserId = Session["username"].ToString();
                cx.PostViewVotes.Add(pv);
                cx.SaveChanges();
                p.ViewCount += 1;
                cx.Entry(p).State = EntityState.Modified;
                cx.SaveChanges();

            }
        }
            catch (NullReferenceException) { }
            
            List<Comment> lc =cx.Comments.Where(x=>x.PostId==id).ToList();
            return View(lc);
        }
        //Counts the number of votes for a post
        public ActionResult PostVoteCount(int id)
        {
            Post p = cx.Posts.First(x => x.PostId == id);
            string user = Session["username"].ToString();
            PostViewVote pv = null;
            try
            {
                // Finds the user's row for this post whether it was made by viewing or by voting;
                // when none exists, First throws and the catch creates one.
                pv = cx.PostViewVotes.First(x => x.PostId == p.PostId && (x.VoteUserId.Trim() == user || x.ViewUserId.Trim()==user));
                // A row made by a view with no vote yet turns into a vote: VoteUserId is filled
                // and, for example, VoteCount 4 becomes 5. A row that already has a vote leaves
                // everything unchanged, so each user counts once.
                if (pv.ViewUserId.Trim() == Session["username"].ToString() && pv.VoteUserId == null)
                {
                    pv.VoteUserId = Session["username"].ToString();
                    p.VoteCount += 1;
                    cx.Entry(pv).State = EntityState.Modified;
                    cx.Entry(p).State = EntityState.Modified;
                    cx.SaveChanges();
                }
            }
            catch (Exception)
            {
                // No earlier row: one row records both the view and the vote, and the vote counter
                // rises. ViewCount is not changed here.
                PostViewVote pa = new PostViewVote();
                pa.PostId = p.PostId;
                pa.VoteUserId = Session["username"].ToString();
                pa.ViewUserId = Session["username"].ToString();
                cx.PostViewVotes.Add(pa);
                p.VoteCount += 1;
                cx.Entry(p).State = EntityState.Modified;
                cx.SaveChanges();
            }
            // No Type is passed, so the list falls back to the default "Most Popular" ordering.
            return RedirectToAction("AllPosts");
        }
        //counts the number of votes for a comment
        public ActionResult CommentVoteCount(int id)
        {
            Comment c = cx.Comments.First(x => x.CommentId == id);
            // Each user may vote once per comment; an existing CommentVote row with the user's
            // name blocks a second vote.
            List<CommentVote> lc = cx.CommentVotes.Where(x => x.CommentId == c.CommentId).ToList();
            bool status = true;
            foreach (CommentVote e in lc)
            {
                if (e.CommentId == c.CommentId && Session["username"].ToString() == e.CommentUserId.Trim())
                {
                    status = false; break;
                }
            }
            if (status)
            {
                CommentVote v = new CommentVote();
                v.CommentId = c.CommentId;
                v.CommentUserId = Session["username"].ToString();
                cx.CommentVotes.Add(v);
                // The vote row is saved before the counter, in two separate SaveChanges calls.
                cx.SaveChanges();
                c.VoteCount += 1;
                cx.Entry(c).State = EntityState.Modified;
                cx.SaveChanges();

            }
            return RedirectToAction("Post",new {id=c.PostId});
        }
        //marks the solved question as solved by changing the title
        public ActionResult MarkAnswer(int id)
        {
            Comment c = cx.Comments.First(x => x.CommentId == id);
            string user = Session["username"].ToString();
            // Only the author of the question may mark an answer; for anyone else First throws
            // before any change.
            Post p = cx.Posts.First(x => x.PostId == c.PostId && x.PostUsername.Trim() == user);
            try
            {
                // If the post already has an accepted answer, this comment is simply marked too
                // and the title is left alone; if not, First throws and the catch adds the title
                // prefix.
                cx.Comments.First(x => x.PostId == c.PostId && x.AnswerStatus == 1);
                c.AnswerStatus = 1;
            }
            catch (Exception)
            {
                // Prefixes the trimmed title once, e.g. "How to sort" becomes "[SOLVED]How to
                // sort"; the "Solved" filter in SearchOnBasis finds posts by this text.
                string title = "[SOLVED]" + p.PostTitle.Trim();
                p.PostTitle = title;
                cx.Entry(p).State = EntityState.Modified;
                try
                {
                    cx.SaveChanges();
                }
                catch (System.Data.Entity.Validation.DbEntityValidationException dbEx)
                {
                    foreach (var validationErrors in dbEx.EntityValidationErrors)
                    {
                        foreach (var validationError in validationErrors.ValidationErrors)
                        {
                            Session["eo"] = "Property: " + validationError.PropertyName + " Error: {1}" + validationError.ErrorMessage;
                        }
                    }
                }
                c.AnswerStatus = 1;
            }
            cx.Entry(c).State = EntityState.Modified;
            try
            {
                cx.SaveChanges();
            }
            catch (System.Data.Entity.Validation.DbEntityValidationException dbEx)
            {
                foreach (var validationErrors in dbEx.EntityValidationErrors)
                {
                    foreach (var validationError in validationErrors.ValidationErrors)
                    {
                        Session["eo"] = "Property: " + validationError.PropertyName + " Error: {1}" + validationError.ErrorMessage;
                    }
                }
            }

            return RedirectToAction("Post", new { id = c.PostId });
        }

        //adds the comment to the db
        [HttpPost]
        public ActionResult AddComment()
        {
            //Gets the comment from the user and adds it to the repository
            Comment c = new Comment();

            // int.Parse throws when the id field is missing or not a number, before anything is
            // saved.
            c.PostId = int.Parse(Request["id"]);
            c.CommentUsername = Session["username"].ToString();
            c.CommentDateTime = DateTime.Now.ToString();
            c.CommentMessage = Request["comment"];
            c.VoteCount = 0;
            c.CommentFile = "";
            try
            {
                for (int i = 0; i < Request.Files.Count; i++)
                {
                    HttpPostedFileBase file = Request.Files[i];
                     string fileName = System.IO.Path.GetFileName(file.FileName);
                     fileName = System.IO.Path.ChangeExtension(fileName, Guid.NewGuid().ToString("N") + System.IO.Path.GetExtension(fileName));
                     file.SaveAs((Server.MapPath("~/Files/" + fileName)));
                         c.CommentFile += fileName + ",";
                }
            }
            catch (Exception) { }
            
            // Raising CommentCount takes the post out of the "UnAnswered" filter and moves it up
            // in "Most Popular".
            Post p = cx.Posts.First(x => x.PostId == c.PostId);
            p.CommentCount += 1;
            cx.Entry(p).State = EntityState.Modified;
            cx.Comments.Add(c);
            cx.SaveChanges();
            return RedirectToAction("Post", new { id = c.PostId });
            
        }
        //Searches for the result based on user selection and returns the result to the caller function
        public List<Post> SearchOnBasis(string key, string content)
        {
            // Saved to session so PostsPages can rebuild the same list for other page numbers.
            type = key;
            Session["content"] = content;
            if (key == "category")
            {
                // '#' starts a URL fragment and each '+' in a query string is decoded as a space,
                // so "C#" arrives as "C" and "C++/C" as "C  /C"; both are restored before the
                // lookup.
                if (content == "C")
                    content += "#";
                else if (content == "C  /C")
                    content = "C++/C";
                // Stored names are compared with trailing spaces removed; First throws for an
                // unknown category.
                Category cat = cx.Categories.First(x => x.CatName.TrimEnd() == content);
                ViewBag.cat = content;
                return cx.Posts.Where(x => x.CatId == cat.CatId).ToList();

            }
            
            ViewBag.cat = key;
            
            // Search matches any part of the title, not tags or comments.
            if (key == "Search Result")
            { ViewBag.Title = "Search Results"; 
                return cx.Posts.Where(x => x.PostTitle.Contains(content)).ToList(); }
            else if (key == "Latest Posts")
            {
                ViewBag.cat = "Latest Posts"; 
                return cx.Posts.OrderByDescending(x => x.PostId).ToList();
            }
            else if (key == "Most Voted")
            {
                ViewBag.cat="Most Voted"; 
                return cx.Posts.OrderByDescending(x => x.VoteCount).ToList();
            }
            else if (key == "Most Viewed")
            {
                ViewBag.cat = "Most Viewed";
                return cx.Posts.OrderByDescending(x => x.ViewCount).ToList();
            }
            else if (key == "UnAnswered")
            {
                ViewBag.cat = "UnAnswered";
                // Counts only comments added through AddComment, because the post's own text is
                // not counted.
                return cx.Posts.Where(x => x.CommentCount == 0).ToList();
            }
            else if (key == "Solved")
            {
                ViewBag.cat = "Solved";
                return cx.Posts.Where(x => x.PostTitle.Contains("[SOLVED]")).ToList();
            }     
            // Any other key, including "" and null, falls through to this default ordering by
            // comment count.
            ViewBag.cat = "Most Popular";
            return cx.Posts.OrderByDescending(x => x.CommentCount).ToList();
          
        }
        //Signs the user in when the user name and password match a user
        [HttpPost]
        public ActionResult Login(string username, string password)
        {
            // Both name and password must match one row exactly; on success the name goes into
            // session, which every other action reads as the current user.
            if (cx.Users.Any(x => x.Username == username && x.Password == password))
                Session["username"] = username;
            else
                TempData["LoginError"] = "Wrong user name or password";
            return RedirectToAction("Index", "Home");
        }
        public ActionResult Logout()
        {
            // With the name cleared, actions that read Session["username"] no longer see a
            // signed-in user.
            Session["username"] = null;             
            return RedirectToAction("Index", "Home");
        }
        
        //Gets the image and name of the user
        public ActionResult MyProfile()
        {
            string username = Session["username"].ToString();
            // First throws when no user matches; a null UserFile is replaced with "" so the view
            // gets a string.
            User u = cx.Users.First(x => x.Username.TrimEnd() == username);
            if (u.UserFile == null)
                u.UserFile = "";
            return View(u);
        }
        //Stores the profile of the user into the db
        public ActionResult EditProfile(User u)
        {
            // The name comes from the session, not the form, so only the signed-in user's row is
            // written.
            u.Username = Session["username"].ToString();
            try
            {
 // Profile images go to a different folder than comment attachments and use the same GUID naming;
 // if reading or saving the upload fails, UserFile keeps the value bound from the form.
 HttpPostedFileBase file = Request.Files[0];
                        string fileName = System.IO.Path.GetFileName(file.FileName);
                        fileName = System.IO.Path.ChangeExtension(fileName, Guid.NewGuid().ToString("N") + System.IO.Path.GetExtension(fileName));
                        file.SaveAs((Server.MapPath("~/Content/themes/Images/" + fileName)));
                        u.UserFile= fileName;
            }
            catch (Exception) { }
                // The whole entity is marked modified, so every mapped column is written from the
                // values bound from the form.
                cx.Entry(u).State = EntityState.Modified;
                cx.SaveChanges();
            
            return RedirectToAction("Index");
        }

        public ActionResult TagSearch(string term)
        {
            // Returns matching Tag rows as JSON; AllowGet is needed because MVC refuses JSON
            // results to GET requests by default.
            return Json(cx.Tags.Where(t => t.TagName.Contains(term)), JsonRequestBehavior.AllowGet);
        }

        protected override void Dispose(bool disposing)
        {
            // Releases the context only on an explicit dispose, before the base controller cleans
            // up.
            if (disposing)
                cx.Dispose();
            base.Dispose(disposing);
        }
    }
}
