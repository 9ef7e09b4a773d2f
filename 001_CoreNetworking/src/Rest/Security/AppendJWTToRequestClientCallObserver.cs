/*
 * Attaches a signed bearer token to the Authorization header of the request on each BeforeCall.
 * The constructor copies the claims from a JWTConfig, adds any fixed validity times to the static
 * claims, and serializes and encodes the payload once when there are no per-request claims and no
 * validity function. Otherwise GeneratePayload rebuilds the payload for each request from the
 * static claims, the dynamic claim callbacks and the validity function. The fixed header segment
 * and the payload are signed with a per-thread HMAC-SHA256 keyed by the UTF-8 secret, and every
 * segment is base64url-encoded.
 */
using System;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Text;
using System.Net;
using System.Runtime.InteropServices;
using System.Threading;
using Core.Types;
using Newtonsoft.Json;

namespace Core.Networking.Rest.Security
{
	public class AppendJWTToRequestClientCallObserver : IClientCallObserver
	{
		/// <summary>
		/// Stays null unless the constructor precomputes it; GeneratePayload returns it as-is when
		/// it is non-empty.
		/// </summary>
		[NotNull] private readonly string staticPayload;
		/// <summary>
		/// HMACSHA256 instances must not run ComputeHash concurrently, so each thread lazily gets
		/// its own instance keyed with the same secret.
		/// </summary>
		[NotNull] private readonly ThreadLocal<HMACSHA256> hashGenerator;
		[NotNull] private readonly Dictionary<string, object> staticClaims;
		[NotNull] private readonly Dictionary<string, Func<string, string, HttpWebRequest, object>> dynamicClaims;
		[NotNull] private readonly DateTime beginnigOfUnixEra = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
		[CanBeNull] private readonly Func<DateTime, JWTConfigBuilder.TokenValidityTimes> tokenValidityTimesFunc;
		[NotNull] private readonly string tokenHeader = "eyJhbGciOiJIUzI1NiIsInR5cCI6IkpXVCJ9"; // header = {"alg":"HS256","typ":"JWT"} 

		[NotNull]
		public static AppendJWTToRequestClientCallObserver Create([NotNull] JWTConfig config)
		{
			return new AppendJWTToRequestClientCallObserver(config);
		}

		private AppendJWTToRequestClientCallObserver([NotNull] JWTConfig config)
		{
			var secretBytes = Encoding.UTF8.GetBytes(config.SecretString);
			hashGenerator = new ThreadLocal<HMACSHA256>(() => new HMACSHA256(secretBytes));

			// These are copies because the config holds the builder's own dictionaries, and the
			// iat, nbf and exp entries added below must not leak back into them.
			staticClaims = new Dictionary<string, object>(config.StaticClaims);
			dynamicClaims = new Dictionary<string, Func<string, string, HttpWebRequest, object>>(config.DynamicClaims);

			// JWTConfigBuilder.AddClaim rejects the names iat, nbf and exp, so these Adds do not
			// collide with user claims.
			if (config.TokenValidityTimes != null)
			{
				if (config.TokenValidityTimes.IssuedAtTime.HasValue)
					staticClaims.Add("iat", ToUnixTimeStamp(config.TokenValidityTimes.IssuedAtTime.Value));
				if (config.TokenValidityTimes.NotBeforeTime.HasValue)
					staticClaims.Add("nbf", ToUnixTimeStamp(config.TokenValidityTimes.NotBeforeTime.Value));
				if (config.TokenValidityTimes.ExpiryTime.HasValue)
					staticClaims.Add("exp", ToUnixTimeStamp(config.TokenValidityTimes.ExpiryTime.Value));
			}

			tokenValidityTimesFunc = config.TokenValidityTimesFunc;

			// Without dynamic claims or a time function, every token carries the same payload, so
			// it is encoded once here.
			if (dynamicClaims.Count == 0 && tokenValidityTimesFunc == null)
			{
				var claims = new Dictionary<string, object>();
				foreach (var claim in staticClaims)
					claims.Add(claim.Key, claim.Value);

				staticPayload = GenerateBase64Url(JsonConvert.SerializeObject(claims));
			}
		}

		public void BeforeCall(string urlServiceName, string urlMethodName, HttpWebRequest webRequest)
		{
			webRequest.Headers.Add("Authorization", "Bearer " + GenerateToken(urlServiceName, urlMethodName, webRequest));
		}

		public void AfterCall(string urlServiceName, string urlMethodName, HttpWebResponse response) { }

		[NotNull]
		private string GenerateToken([NotNull] string urlServiceName, [NotNull] string urlMethodName, [NotNull] HttpWebRequest webRequest)
		{
			// The payload is already base64url text, and the signature covers exactly that text.
			var payload = GeneratePayload(urlServiceName, urlMethodName, webRequest);
			var signature = GenerateSignature(payload);
			return tokenHeader + "." + payload + "." + signature;
		}

		[NotNull]
		private string GeneratePayload([NotNull] string urlServiceName, [NotNull] string urlMethodName, [NotNull] HttpWebRequest webRequest)
		{
			if (!string.IsNullOrEmpty(staticPayload))
				return staticPayload;

			var claims = new Dictionary<string, object>();

			foreach (var claim in staticClaims)
				claims.Add(claim.Key, claim.Value);

			foreach (var dynamicClaim in dynamicClaims)
			{
				// Callbacks run on every request in dictionary order. Their exceptions propagate
				// out of BeforeCall and the header is not added.
				var value = dynamicClaim.Value(urlServiceName, urlMethodName, webRequest);
				claims.Add(dynamicClaim.Key, value);
			}

			if (tokenValidityTimesFunc != null)
			{
				// Local time is passed in, but ToUnixTimeStamp converts to UTC, so the offset does
				// not reach the token.
				var tokenValidityTimes = tokenValidityTimesFunc(DateTime.Now);

				if (tokenValidityTimes.IssuedAtTime.HasValue)
					claims.Add("iat", ToUnixTimeStamp(tokenValidityTimes.IssuedAtTime.Value));
				if (tokenValidityTimes.NotBeforeTime.HasValue)
					claims.Add("nbf", ToUnixTimeStamp(tokenValidityTimes.NotBeforeTime.Value));
				if (tokenValidityTimes.ExpiryTime.HasValue)
					claims.Add("exp", ToUnixTimeStamp(tokenValidityTimes.ExpiryTime.Value));
			}

			return GenerateBase64Url(JsonConvert.SerializeObject(claims));
		}

		[NotNull]
		private string GenerateSignature([NotNull] string payload)
		{
			// The signed input is the encoded header, a dot and the encoded payload, exactly as
			// they appear in the final token.
			var data = hashGenerator.Value.ComputeHash(Encoding.UTF8.GetBytes(tokenHeader + "." + payload));
			return GenerateBase64Url(data);
		}


		[NotNull]
		private string GenerateBase64Url([NotNull] string inString)
		{
			return GenerateBase64Url(Encoding.UTF8.GetBytes(inString));
		}

		[NotNull]
		private string GenerateBase64Url([NotNull] byte[] inArray)
		{
			// Base64url drops padding and swaps the URL-unsafe characters: bytes FB FF give
			// "+/8=", which becomes "-_8".
			return Convert.ToBase64String(inArray).TrimEnd('=').Replace('+', '-').Replace('/', '_');
		}

		private int ToUnixTimeStamp(DateTime time)
		{
			// Unspecified-kind times are treated as local by ToUniversalTime, and the int cast
			// truncates fractions, so 1970-01-01 00:01:30.9 UTC gives 90.
			return (int) time.ToUniversalTime().Subtract(beginnigOfUnixEra).TotalSeconds;
		}
	}
}
