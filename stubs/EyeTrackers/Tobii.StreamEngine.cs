// Stand-in for Tobii.StreamEngine (Tobii Stream Engine .NET binding): a device is present when EYEMOT_TOBII_DEVICE holds its name
using System;
using System.Collections.Generic;

namespace Tobii.StreamEngine
{
    public static class Interop
    {
        public enum tobii_field_of_use_t { TOBII_FIELD_OF_USE_INTERACTIVE = 1, TOBII_FIELD_OF_USE_ANALYTICAL = 2 }

        internal static string Name => Environment.GetEnvironmentVariable("EYEMOT_TOBII_DEVICE");

        /// <summary>
        /// Returns nothing and always succeeds with a fixed handle, ignoring customLog, whereas
        /// Stream Engine calls return a tobii_error_t.
        /// </summary>
        public static void tobii_api_create(out IntPtr apiContext, object customLog) => apiContext = new IntPtr(1);

        public static void tobii_enumerate_local_device_urls(IntPtr api, out List<string> device_urls)
            => device_urls = Name == null ? new List<string>() : new List<string> { "tobii-prp://stand-in" };

        public static void tobii_device_create(IntPtr api, string url, tobii_field_of_use_t field_of_use, out IntPtr device)
            => device = url == "tobii-prp://stand-in" ? new IntPtr(2) : IntPtr.Zero;

        public static void tobii_get_device_name(IntPtr device, out string device_name)
            => device_name = device == IntPtr.Zero ? null : Name;

        // 立て替えのハンドルは何も持たない
        public static void tobii_device_destroy(IntPtr device) { }

        public static void tobii_api_destroy(IntPtr api) { }
    }
}
