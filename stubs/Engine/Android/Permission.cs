// Stand-in for the engine's UnityEngine.Android runtime permissions. The callers import the namespace but ask for no
// permission (a desktop has no runtime permissions), so the class holds no members.
namespace UnityEngine.Android
{
    public static class Permission { }
}
