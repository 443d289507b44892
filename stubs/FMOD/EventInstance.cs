// Stand-in for FMOD Studio's EventInstance: a handle into FMODUnity.RuntimeManager's registry of
// instances. A default, released or cleared handle is not valid, and calls on it do nothing.
using FMODUnity;

namespace FMOD.Studio
{
    public enum STOP_MODE
    {
        ALLOWFADEOUT,
        IMMEDIATE,
    }

    public struct EventInstance
    {
        /// <summary>Registry key; 0 is no instance.</summary>
        internal int handle;

        internal EventInstance(int handle) { this.handle = handle; }

        public bool isValid() => RuntimeManager.IsLive(handle);

        public void clearHandle() { handle = 0; }

        public RESULT start() => RuntimeManager.Start(handle);

        public RESULT stop(STOP_MODE mode) => RuntimeManager.Stop(handle, mode);

        /// <summary>Invalidates the handle; a started instance is left to play out.</summary>
        public RESULT release() => RuntimeManager.Release(handle);

        public RESULT set3DAttributes(ATTRIBUTES_3D attributes) => RuntimeManager.Set3DAttributes(handle, attributes);

        public RESULT setParameterByName(string name, float value, bool ignoreseekspeed = false) =>
            RuntimeManager.SetParameter(handle, name, value);
    }
}
