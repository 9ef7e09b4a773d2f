/*
 * Carries what JWTConfigBuilder.Build gathers (secret, fixed and per-request claims, fixed
 * validity times or a validity function) to AppendJWTToRequestClientCallObserver. Its members are
 * internal, so instances come from the builder, and the dictionaries are held by reference.
 */
using System;
using System.Collections.Generic;
using System.Net;
using Core.Types;

namespace Core.Networking.Rest.Security
{
	public class JWTConfig
	{
		[NotNull] internal string SecretString { get; }
		[NotNull] internal Dictionary<string, object> StaticClaims { get; }
		[NotNull] internal Dictionary<string, Func<string, string, HttpWebRequest, object>> DynamicClaims { get; }
		/// <summary>
		/// When built by JWTConfigBuilder, at most one of these two is non-null.
		/// </summary>
		[CanBeNull] internal JWTConfigBuilder.TokenValidityTimes TokenValidityTimes { get; }
		[CanBeNull] internal Func<DateTime, JWTConfigBuilder.TokenValidityTimes> TokenValidityTimesFunc { get; }

		internal JWTConfig(
			[NotNull] string secretString,
			[NotNull] Dictionary<string, object> staticClaims,
			[NotNull] Dictionary<string, Func<string, string, HttpWebRequest, object>> dynamicClaims,
			[CanBeNull] JWTConfigBuilder.TokenValidityTimes tokenValidityTimes,
			[CanBeNull] Func<DateTime, JWTConfigBuilder.TokenValidityTimes> tokenValidityTimesFunc
			)
		{
			SecretString = secretString;
			StaticClaims = staticClaims;
			DynamicClaims = dynamicClaims;
			TokenValidityTimes = tokenValidityTimes;
			TokenValidityTimesFunc = tokenValidityTimesFunc;
		}
	}
}
