/*
 * Builds one client-side HttpWebRequest for a remote method call from the path, method metadata,
 * arguments and client settings.
 */
using System;
using System.Net;
using Core.Networking.Rest.Internal.Entities;
using Core.Types;

namespace Core.Networking.Rest.Internal
{
    internal interface IClientHttpWebRequestProducer
    {
        /// <summary>
        /// Annotated as pure and never returning null.
        /// </summary>
        [Pure]
        [NotNull]
        HttpWebRequest Create([NotNull] String hostAndServiceNamePath, [NotNull] MethodCallInfo mci, [NotNull] object[] callParameters, [NotNull] RestServiceClientCreatorParams clientParameters);
    }
}
