using Installer.Models.Responses;
using Installer.Client.Core.Utilities;
using Installer.Client.Core.Utilities.Unpack;

namespace Installer.Client.Core.Api
{
    /// <summary>
    /// Expand builds a MetaData from the product, version and channel and passes it to
    /// Variables.ExpandString; the overload without an installation skips installation-specific
    /// values.
    /// </summary>
    public static class CoreUtil {
        /// <summary>
        /// Expand software variables in a given string
        /// </summary>
        /// <param name="inpt">string to expand</param>
        /// <param name="inst">The installation</param>
        /// <param name="prod">The product this release belongs to</param>
        /// <param name="vers">The product version this release belongs to</param>
        /// <param name="chan">The channel this release belongs to</param>
        /// <returns>Expanded string</returns>
        public static string Expand(string inpt, Installation inst, ProductResponse prod, ProductVersionResponse vers,
                                    ChannelResponse chan)
            => Variables.ExpandString(inpt, inst, new MetaData(prod, vers, chan));

        /// <summary>
        /// Expand software variables in a given string<br/>
        /// WARNING: Do not call when installing a fresh installation<br/>
        /// Usage of this in that context will result in undefined behaviour<br/>
        /// <see cref="Expand(string, Installation, ProductResponse, ProductVersionResponse, ChannelResponse)"/>>
        /// <see cref="Expand(string, ProductResponse, ProductVersionResponse, ChannelResponse)"/>
        /// </summary>
        /// <param name="inpt">string to expand</param>
        /// <param name="prod">The product this release belongs to</param>
        /// <param name="vers">The product version this release belongs to</param>
        /// <param name="chan">The channel this release belongs to</param>
        /// <returns>Expanded string</returns>
        public static string Expand(string inpt, ProductResponse prod, ProductVersionResponse vers, ChannelResponse chan)
            => Variables.ExpandString(inpt, new MetaData(prod, vers, chan));



        /// <summary>
        /// Resume installation given a .part file
        /// </summary>
        /// <param name="installationPath"></param>
        /// <param name="name"></param>
        public static void Resume(string installationPath, string name)
            => ResumeFile.Resume(installationPath, name);
    }
}
