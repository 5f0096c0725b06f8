/*
 * Serves the admin pages for posts, users, comments, categories and tags. Most actions query or
 * change data directly through the entity context ed, while post edits, user and comment deletion
 * and category saving go through the repository hr. Deletions remove dependent rows and adjust the
 * stored counters before a single SaveChanges commits them. Outcomes reach the views through
 * Session["Message"].
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Web;
using System.Web.Mvc;
using AskCode.Models;
using PagedList;

namespace AskCode.Controllers
{
    public class AdminController : Controller
    {
        IHomeRepository hr;
        public AdminController(HomeRepository h)
        {
            hr = h;
        }

        /// <summary>
        /// One context per controller instance; every query and change in these actions uses it,
        /// and Dispose releases it.
        /// </summary>
        askCodeDataEntities4 ed = new askCodeDataEntities4();
        public ActionResult Index()
        {
            // Clears the session's login state whenever the admin index is opened.
            Session["Login"] = null;
            Session["username"] = null;
            return View();
        }
        public ActionResult Posts()
        {
            
            return View();
        }
        public ActionResult EditPost(int id)
        {
            // First throws if no post or no comment matches id; the view gets the post's first
            // matching comment, with the post title passed separately in ViewBag.
            var post = ed.Posts.First(it => it.PostId == id);
            Comment c = ed.Comments.First(x => x.PostId == id);
            ViewBag.PostTitle = post.PostTitle;
            return View(c);
        }
        public ActionResult DeletePost(int id)
        {
            var post = ed.Posts.First(it => it.PostId == id);
            Category cat = ed.Categories.First(x => x.CatId == post.CatId);
            // Keeps the category's post counter in step, e.g. a PostCount of 5 becomes 4; marking
            // it Modified makes SaveChanges write it.
            cat.PostCount = cat.PostCount - 1;
            ed.Entry(cat).State = System.Data.Entity.EntityState.Modified;
            var comments = ed.Comments.Where(x => x.PostId == id);
            foreach(Comment comment in comments)
            {
                ed.Comments.Remove(comment);
                // Each comment's votes are removed too; nothing is written until the single
                // SaveChanges below, so all removals commit together.
                foreach (var item in ed.CommentVotes.Where(x=>x.CommentId==comment.CommentId))
                {
                    ed.CommentVotes.Remove(item);
                }
            }
            var views = ed.PostViewVotes.Where(x => x.PostId == id);
            foreach (var item in views)
            {
                ed.PostViewVotes.Remove(item);
            }
            ed.Posts.Remove(post);
            ed.SaveChanges();
            Session["Message"] = "Deleted";
            return RedirectToAction("Posts");
            
        }
        /// <summary>
        /// Hands the bound comment to the repository and renders the Posts view directly rather
        /// than redirecting.
        /// </summary>
        public ActionResult EdittedPost(Comment c)
        {
            hr.Edit(c);
            Session["Message"] = "Editted";
            return View("Posts");
        }

        public ActionResult Users()
        {
            return View();
        }

        public ActionResult ViewUser(string id)
        {
            return View(ed.Users.First(x => x.Username == id));
        }

        

        public ActionResult EditUser(string id)
        {
            return View(ed.Users.First(x => x.Username == id));
        }
        public ActionResult Edit(User i)
        {
            // Attaching the posted user as Modified makes SaveChanges overwrite every mapped
            // column with the bound values; invalid input shows the edit form again.
            if(ModelState.IsValid)
            {
                ed.Entry(i).State = System.Data.Entity.EntityState.Modified;
                ed.SaveChanges();
                Session["Message"] = "Editted";
                return View("Users");
            }
            else
            {
                return View("EditUser");
            }
        }

        public ActionResult DeleteUser(string id)
        {
            hr.DeleteUser(id);
            Session["Message"] = "Deleted";
            return RedirectToAction("Users");
        }
        public ActionResult AddCategory()
        {
            return View();
        }
        public ActionResult AddedCategory()
        {
            // Takes the name from the request field "cat"; a new category starts with a PostCount
            // of 0.
            var name = Request["cat"];
            Category c = new Category();
            c.CatName = name;
            c.PostCount = 0;
            hr.save(c);
            Session["Message"] = "Category Added";
            return View("Index");
        }
        public ActionResult ShowComments(int id)
        {
            return View(ed.Comments.Where(x=>x.PostId==id).ToList());

        }

        public ActionResult DeleteComment(int id)
        {
            // Votes are marked for removal first, and the owning post id is read before the
            // comment goes to hr.DeleteComment; the post's CommentCount then drops by one, e.g. 3
            // to 2, and is saved with the vote removals.
            var votes = ed.CommentVotes.Where(x => x.CommentId == id);
            foreach(var item in votes)
            {
                ed.CommentVotes.Remove(item);
            }
            int postId = ed.Comments.First(x => x.CommentId == id).PostId;
            hr.DeleteComment(id);

            Post p = ed.Posts.First(x => x.PostId == postId);
            p.CommentCount = p.CommentCount - 1;
            ed.Entry(p).State = System.Data.Entity.EntityState.Modified;
            ed.SaveChanges();
            return View("Posts");
            

        }
        public  ActionResult Categories()
        {
            return View(ed.Categories.ToList());
        }

        public ActionResult DeleteCategory(int id)
        {
            var category = ed.Categories.First(x => x.CatId == id);
            // Cascades by hand: for each post in the category its comments, their votes and its
            // view votes are removed, then the post, then the category, all committed by one
            // SaveChanges.
            foreach(var post in ed.Posts.Where(x=>x.CatId==category.CatId))
            {
                foreach(var comment in ed.Comments.Where(x=>x.PostId==post.PostId))
                {
                    ed.Comments.Remove(comment);
                    foreach(var vote in ed.CommentVotes.Where(x=>x.CommentId==comment.CommentId))
                    {
                        ed.CommentVotes.Remove(vote);
                    }
                }
                var views = ed.PostViewVotes.Where(x => x.PostId == post.PostId);
                foreach (var item in views)
                {
                    ed.PostViewVotes.Remove(item);
                }
                ed.Posts.Remove(post);
            }
            ed.Categories.Remove(category);
            ed.SaveChanges();
            Session["Message"] = "Deleted";
            return View("Categories",ed.Categories.ToList());
        }

        public ActionResult Tags()
        {
            return View(ed.Tags.ToList());
        }

        public ActionResult DeleteTag(int id)
        {
            Tag t = ed.Tags.First(x => x.TagId == id);
            ed.Tags.Remove(t);
            ed.SaveChanges();
            Session["Message"] = "Deleted";
            return View("Tags",ed.Tags.ToList());
        }

        public ActionResult AddTag()
        {
            return View();
        }

        public ActionResult AddedTag()
        {
            var name = Request["tag"];
            Tag t = new Tag();
            t.TagName = name;
            ed.Tags.Add(t);
            ed.SaveChanges();
            Session["Message"] = "Tag Added";
            return View("Index");
        }

        public JsonResult IsAvailable(string Username)
        {
            // Returns true when no stored username, after trimming, equals the given one; e.g. a
            // stored "bob " makes "bob" unavailable. AllowGet lets the JSON answer a GET request.
            var res = ed.Users.Where(t => t.Username.Trim().Equals(Username)).Count() == 0;
            return Json(res, JsonRequestBehavior.AllowGet);
        }

        protected override void Dispose(bool disposing)
        {
            // Disposes the context only on explicit disposal, before the base controller cleans
            // up.
            if (disposing)
                ed.Dispose();
            base.Dispose(disposing);
        }
    }
}
