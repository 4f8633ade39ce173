// Stand-in for the Android resource classes that Xamarin generates into the libraries FarseerPhysicsXNA,
// GameStateManagement and PurchaseManagement (the app's Resource.Designer.cs assigns their ids).
namespace FarseerPhysicsXNA
{
    public class Resource
    {
        public class String
        {
            public static int library_name;
        }
    }
}

namespace GameStateManagement
{
    public class Resource
    {
        public class String
        {
            public static int library_name;
        }
    }
}

namespace PurchaseManagement
{
    public class Resource
    {
        public class String
        {
            public static int library_name;
        }
    }
}
