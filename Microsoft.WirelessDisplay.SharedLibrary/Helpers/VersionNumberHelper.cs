using System;

namespace Microsoft.WirelessDisplay.SharedLibrary.Helpers
{
    public static class VersionNumberHelper
    {
        /// <summary>
        ///     target版本是否比source版本更新
        /// </summary>
        public static bool IsTargetVersionNewerThanSourceVersion(string sourceVersion, string targetVersion,
            bool isIncludeEqual = false)
        {
            var result = false;
            if (!string.IsNullOrWhiteSpace(targetVersion))
            {
                var source = Version.TryParse(sourceVersion, out var version)
                    ? version
                    : new Version(0, 0, 0, 0);
                if (Version.TryParse(targetVersion, out var eqVersion))
                {
                    if (source.Major < eqVersion.Major ||
                        (source.Major == eqVersion.Major && source.Minor < eqVersion.Minor) ||
                        (source.Major == eqVersion.Major &&
                         source.Minor == eqVersion.Minor &&
                         (source.Build < eqVersion.Build || source.Build == eqVersion.Build & (source.Revision < eqVersion.Revision || source.Revision == eqVersion.Revision & isIncludeEqual))))
                    {
                        result = true;
                    }
                }
            }

            return result;
        }

        public static bool IsNewerThanSourceVersion(
            this string target,
            string source,
            bool isIncludeEqual = false)
        {
            return IsTargetVersionNewerThanSourceVersion(source, target, isIncludeEqual);
        }
    }
}
