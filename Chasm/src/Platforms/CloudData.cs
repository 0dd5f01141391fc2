/*
 * Carries world and user save streams with a cloud storage result.
 */
using System.IO;

namespace Chasm.Platforms
{
    public class CloudData
    {
        public MemoryStream WorldData;
        public MemoryStream UserData;

        public CloudStorageResult Result;
    }
}
