/*
 * Collects a secret, claims and validity settings through chained calls, and Build packages them
 * into a JWTConfig. Claim names are checked so each name appears once across fixed and per-request
 * claims, and iat, nbf and exp come only from AddTokenValidityClaims. Fixed validity times and a
 * validity function exclude each other. Build passes the builder's own dictionaries, so later
 * AddClaim calls also change an existing JWTConfig until the observer copies it.
 */
using System;
using System.Collections.Generic;
using System.Net;
using Core.Types;

namespace Core.Networking.Rest.Security
{
    public class JWTConfigBuilder
    {
        [NotNull] private readonly string secretString;
        [NotNull] private readonly Dictionary<string, object> staticClaims;
        [NotNull] private readonly Dictionary<string, Func<string, string, HttpWebRequest, object>> dynamicClaims;
        /// <summary>
        /// At most one of these two is set. Repeating the same overload replaces the earlier value.
        /// </summary>
        [CanBeNull] private TokenValidityTimes tokenValidityTimes;
        [CanBeNull] private Func<DateTime, TokenValidityTimes> tokenValidityTimesFunc;

        [NotNull]
        public static JWTConfigBuilder Create([NotNull] string secretString)
        {
            return new JWTConfigBuilder(secretString);
        }

        private JWTConfigBuilder([NotNull] string secretString)
        {
            this.secretString = secretString;
            staticClaims = new Dictionary<string, object>();
            dynamicClaims = new Dictionary<string, Func<string, string, HttpWebRequest, object>>();
        }

        [NotNull]
        public JWTConfigBuilder AddClaim([NotNull] string name, [NotNull] object value)
        {
            VerifyClaimName(name);
            staticClaims.Add(name, value);
            return this;
        }

        [NotNull]
        public JWTConfigBuilder AddClaim([NotNull] string name, [NotNull] Func<string, string, HttpWebRequest, object> valueFunc)
        {
            VerifyClaimName(name);
            dynamicClaims.Add(name, valueFunc);
            return this;
        }

        [NotNull]
        public JWTConfigBuilder AddTokenValidityClaims([NotNull] TokenValidityTimes tokenValidityTimes)
        {
            // For example, adding a function and then fixed times throws here instead of silently
            // keeping both.
            if (tokenValidityTimesFunc != null)
                throw new ArgumentException("tokenValidityTimeFunc is already set");

            this.tokenValidityTimes = tokenValidityTimes;
            return this;
        }

        [NotNull]
        public JWTConfigBuilder AddTokenValidityClaims([NotNull] Func<DateTime, TokenValidityTimes> tokenValidityTimesFunc)
        {
            if (tokenValidityTimes != null)
                throw new ArgumentException("tokenValidityTimes is already set");

            this.tokenValidityTimesFunc = tokenValidityTimesFunc;
            return this;
        }

        [NotNull]
        public JWTConfig Build()
        {
            return new JWTConfig(secretString, staticClaims, dynamicClaims, tokenValidityTimes, tokenValidityTimesFunc);
        }

        private void VerifyClaimName([NotNull] string name)
        {
            // The observer adds these three names itself from the validity times using
            // Dictionary.Add, so a user-supplied duplicate would throw there.
            if (name == "iat" || name == "nbf" || name == "exp")
                throw new ArgumentException("iat, nbf and exp claims can only be set using AddTokenValidityClaims method");

            // Both dictionaries are checked because the observer merges them into one payload
            // dictionary, where a shared name would throw.
            if (staticClaims.ContainsKey(name))
                throw new ArgumentException("This claim was already added");

            if (dynamicClaims.ContainsKey(name))
                throw new ArgumentException("This claim was already added");
        }

        /// <summary>
        /// Each property left null is omitted from the token. Local times are converted to UTC
        /// seconds.
        /// </summary>
        public class TokenValidityTimes
        {
            [CanBeNull]
            public DateTime? IssuedAtTime { get; set; }

            [CanBeNull]
            public DateTime? NotBeforeTime { get; set; }

            [CanBeNull]
            public DateTime? ExpiryTime { get; set; }
        }
    }
}
