/*
 * Converts between an HTTP body stream and objects in both directions, using an optional format
 * hint and shared parameters.
 */
using System;
using Core.Tools;
using Core.Types;

namespace Core.Networking.Rest.Internal
{
    internal interface IBodySerializer
    {
        /// <summary>
        /// Deserialization may return null.
        /// </summary>
        [CanBeNull]
        object Deserialize([NotNull] WriteOnlyOptimizedForFixedSizeMemoryStream bodyStream, [CanBeNull] String bodyFormatHint, [NotNull] BodySerializerParameters parameters);
        SerializationResult Serialize([NotNull] object obj, [CanBeNull] String bodyHintFormat, [NotNull] BodySerializerParameters parameters);
    }
}
