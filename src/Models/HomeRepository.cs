/*
 * Adds posts and categories, updates a comment, and removes a user or comment by key through one
 * Entity Framework context, saving each change at once.
 */
using System.Data.Entity;
using System.Linq;

namespace AskCode.Models
{
    public interface IHomeRepository
    {
        void save(Post p);
        void save(Category c);
        void Edit(Comment c);
        void DeleteUser(string id);
        void DeleteComment(int id);
    }

    public class HomeRepository : IHomeRepository
    {
        /// <summary>
        /// One context per repository instance, shared by all its methods.
        /// </summary>
        askCodeDataEntities4 db = new askCodeDataEntities4();

        public void save(Post p)
        {
            db.Posts.Add(p);
            db.SaveChanges();
        }

        public void save(Category c)
        {
            db.Categories.Add(c);
            db.SaveChanges();
        }

        public void Edit(Comment c)
        {
            db.Entry(c).State = EntityState.Modified;
            db.SaveChanges();
        }

        public void DeleteUser(string id)
        {
            // First throws when no user has that name, so an unknown id fails before anything is
            // removed.
            db.Users.Remove(db.Users.First(x => x.Username == id));
            db.SaveChanges();
        }

        public void DeleteComment(int id)
        {
            db.Comments.Remove(db.Comments.First(x => x.CommentId == id));
            db.SaveChanges();
        }
    }
}
