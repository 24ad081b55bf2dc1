/*
 * Compares dotted version strings via System.Version, with an extension-method form that takes the
 * target as its receiver.
 */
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
            // An empty or unparseable target always yields false; an unparseable source counts as
            // 0.0.0.0.
            if (!string.IsNullOrWhiteSpace(targetVersion))
            {
                var source = Version.TryParse(sourceVersion, out var version)
                    ? version
                    : new Version(0, 0, 0, 0);
                if (Version.TryParse(targetVersion, out var target))
                {
                    // Compares fields from Major down; Version reports a missing Build or Revision
                    // as -1, so "1.2.0" counts as newer than "1.2". Equal versions count only when
                    // isIncludeEqual is true.
                    if (source.Major < target.Major ||
                        (source.Major == target.Major && source.Minor < target.Minor) ||
                        (source.Major == target.Major &&
                         source.Minor == target.Minor &&
                         (source.Build < target.Build || source.Build == target.Build & (source.Revision < target.Revision || source.Revision == target.Revision & isIncludeEqual))))
                    {
                        result = true;
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Swaps argument order so it reads as target.IsNewerThanSourceVersion(source); e.g.
        /// "2.0".IsNewerThanSourceVersion("1.9") is true.
        /// </summary>
        public static bool IsNewerThanSourceVersion(
            this string target,
            string source,
            bool isIncludeEqual = false)
        {
            return IsTargetVersionNewerThanSourceVersion(source, target, isIncludeEqual);
        }
    }
}
