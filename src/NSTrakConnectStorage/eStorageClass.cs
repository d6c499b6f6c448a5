/*
 * Chooses cloud (0) or local (1) storage; Storage.Init(Int32) casts these codes.
 */
namespace NSTrakConnectStorage
{
    public enum eStorageClass
    {
        USE_CLOUD = 0,
        USE_LOCAL = 1,
    }
}
