// Stand-in for the Oraycn.MFile media-file library: only the licence call that the driver makes.
// It records the user it was given and checks nothing.
namespace Oraycn.MFile
{
    public static class GlobalUtil
    {
        private static string authorizedUser;

        public static void SetAuthorizedUser(string user, string password)
        {
            authorizedUser = user;
        }
    }
}
