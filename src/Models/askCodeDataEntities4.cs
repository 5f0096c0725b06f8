/*
 * Entity Framework context and the entity classes it maps: posts with their category, comments,
 * categories, users, tags, and the view, vote and comment-vote records that tie user names to
 * posts and comments.
 */
using System.ComponentModel.DataAnnotations;
using System.Data.Entity;

namespace AskCode.Models
{
    public class askCodeDataEntities4 : DbContext
    {
        /// <summary>
        /// The connection string is read from configuration under the name askCodeDataEntities4.
        /// </summary>
        public askCodeDataEntities4() : base("name=askCodeDataEntities4") { }

        public DbSet<Post> Posts { get; set; }
        public DbSet<Comment> Comments { get; set; }
        public DbSet<Category> Categories { get; set; }
        public DbSet<User> Users { get; set; }
        public DbSet<Tag> Tags { get; set; }
        public DbSet<PostViewVote> PostViewVotes { get; set; }
        public DbSet<CommentVote> CommentVotes { get; set; }
    }

    public class Post
    {
        public int PostId { get; set; }
        public int CatId { get; set; }
        public string PostTitle { get; set; }
        public string PostUsername { get; set; }
        /// <summary>
        /// Dates are held as strings, so any ordering on them is text order rather than time order.
        /// </summary>
        public string PostDateTime { get; set; }
        public int CommentCount { get; set; }
        public int ViewCount { get; set; }
        public int VoteCount { get; set; }
        public string Tags { get; set; }
        /// <summary>
        /// Navigation to the category whose key matches CatId; being virtual lets Entity Framework
        /// load it lazily when proxies are enabled.
        /// </summary>
        public virtual Category Category { get; set; }
    }

    public class Comment
    {
        public int CommentId { get; set; }
        public int PostId { get; set; }
        public string CommentUsername { get; set; }
        public string CommentDateTime { get; set; }
        public string CommentMessage { get; set; }
        public string CommentFile { get; set; }
        public int VoteCount { get; set; }
        public int AnswerStatus { get; set; }
    }

    public class Category
    {
        /// <summary>
        /// The key is marked explicitly because CatId fits neither the Id nor the CategoryId naming
        /// convention.
        /// </summary>
        [Key]
        public int CatId { get; set; }
        public string CatName { get; set; }
        public int PostCount { get; set; }
    }

    public class User
    {
        /// <summary>
        /// A user's key is the user name itself, so names are unique and DeleteUser finds users by
        /// it.
        /// </summary>
        [Key]
        public string Username { get; set; }
        public string Password { get; set; }
        public string UserFile { get; set; }
    }

    public class Tag
    {
        public int TagId { get; set; }
        public string TagName { get; set; }
    }

    public class PostViewVote
    {
        public int Id { get; set; }
        public int PostId { get; set; }
        public string ViewUserId { get; set; }
        public string VoteUserId { get; set; }
    }

    public class CommentVote
    {
        public int Id { get; set; }
        public int CommentId { get; set; }
        public string CommentUserId { get; set; }
    }
}
