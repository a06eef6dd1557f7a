using System.Collections.Generic;

 
public class FacebookApiDto
{
    /// <summary>
    /// Graph API version strings for building request paths.
    /// </summary>
    public static string GraphVersion1_0 = "v1.0";
    public static string GraphVersion2_0 = "v2.0";
    
    public class MeResponse
    {
        public string id { get; set; }
        public string first_name { get; set; }
    }

    // Response of GET /me/friends
    //    * Firends whose have same app id (e.g. this App and SameScreen)
    //    * Max 25 friends' information
    public class GetFriendResponse
    {
        /// <summary>
        /// Holds one page at most; follow paging.next for more.
        /// </summary>
        public List<Friend> data { get; set; }        // Friend Data
        public PagingData paging { get; set; }        // Paging Data
    }

    public class Friend
    {
        public string name { get; set; }            // Friend name
        /// <summary>
        /// Social-network ID, not this game's user ID.
        /// </summary>
        public string id { get; set; }                // Friend UID(NOT User ID in this App)
        public FriendPictureData picture { get; set; }    // Friend Picture Data
        public bool installed { get; set; }            // Installed this app in not. true:yes, false:no
    }

    public class AppRequestResponse
    {
        public List<AppRequest> data { get; set; }    // App Request Data
        public PagingData paging { get; set; }        // Paging Data
    }

    // APP Request Data
    public class AppRequest
    {
        public Application application { get; set; }    // APP Data
        public string created_time { get; set; }        // created date
        /// <summary>
        /// Free-form payload sent with the request; its format is set by the sender.
        /// </summary>
        public string data { get; set; }                // data
        public string message { get; set; }            // message
        public string id { get; set; }                // App Request ID
        public User from { get; set; }                // requester User
        public User to { get; set; }                    // request to send User
    }

    // APP Data
    public class Application
    {
        public string name { get; set; }    // APP Name
        /// <summary>
        /// The @ prefix lets the C# keyword serve as the JSON field name.
        /// </summary>
        public string @namespace { get; set; }    // APP Namespace
        public string id { get; set; }        // APP ID
    }

    // User Data
    public class User
    {
        public string name { get; set; }    // User Name
        public string id { get; set; }        // User UID(maybe not relation to user id)
    }

    // Friend Picture Data
    public class FriendPicture
    {
        public FriendPictureData data { get; set; }        // Picture Data
    }

    public class FriendPictureData
    {
        public string url { get; set; }        // Picture URL
        /// <summary>
        /// True when the user has no custom profile picture.
        /// </summary>
        public bool is_silhouette { get; set; }    // Silhouette picture or not. no support default picture
    }

    // Paging Data
    public class PagingData
    {
        public string next { get; set; }        // next paging URL
        public string previous { get; set; }    // previous paging URL
    }
}
