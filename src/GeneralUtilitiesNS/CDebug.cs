using UnityEngine;

namespace GeneralUtilitiesNS
{
    public static class CDebug
    {
        public static bool enable_debug_log = true;

        public static void Log<T>(T args)
        {
            if (enable_debug_log)
            {
#if UNITY_EDITOR
                Debug.Log(args);
#endif
            }
        }
        
        public static void Log<T>(T args, T detail)
        {
            if (enable_debug_log)
            {
#if UNITY_EDITOR
                Debug.Log(args + "------ " + detail);
#endif
            }
        }
        
        public static void LogError<T>(T args)
        {
            if (enable_debug_log)
            {
#if UNITY_EDITOR
                Debug.LogError(args);
#endif
            }
        }
        
        public static void LogError<T>(T args, T detail)
        {
            if (enable_debug_log)
            {
#if UNITY_EDITOR
                Debug.LogError(args + "------ " + detail);
#endif
            }
        }
        
        public static void LogWarning<T>(T args)
        {
            if (enable_debug_log)
            {
#if UNITY_EDITOR
                Debug.LogWarning(args);
#endif
            }
        }
        
        public static void LogWarning<T>(T args, T detail)
        {
            if (enable_debug_log)
            {
#if UNITY_EDITOR
                Debug.LogWarning(args + "------ " + detail);
#endif
            }
        }
    }
}
