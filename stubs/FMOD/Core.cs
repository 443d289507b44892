// Stand-in for the FMOD core API types the scripts touch: RESULT, VECTOR and ATTRIBUTES_3D.
namespace FMOD
{
    /// <summary>Result of an FMOD call; the stand-in only ever gives OK or ERR_INVALID_HANDLE.</summary>
    public enum RESULT
    {
        OK,
        ERR_INVALID_HANDLE,
    }

    public struct VECTOR
    {
        public float x;
        public float y;
        public float z;
    }

    /// <summary>3D placement of a sound; the stand-in keeps only the position.</summary>
    public struct ATTRIBUTES_3D
    {
        public VECTOR position;
    }
}
