/*
 * Exercises the access-rights library from outside: the parser on valid and broken input, each
 * verifier kind in Rules, the per-user verifiers with their parameter dictionary, the clearance
 * fallback for rights without rules, the composite manager and the factory, and the process-wide
 * override event. Every manager comes from a fresh parse of Rules with the shared Details set as
 * the grant result. Assert.Same therefore shows that a call was granted, and SecurityException
 * shows that it was refused.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Text;
using Core.AccessRights;
using Core.AccessRights.Tools;
using Core.Resources;
using Core.Tools;
using Core.Types;
using Xunit;

namespace Core.Tests
{
    /// <summary>
    /// One class, so that the test that subscribes to the process-wide event aggregator runs apart
    /// from the others.
    /// </summary>
    public class AccessRightsTests
    {
        /// <summary>
        /// Each AccessRight id is matched to a Right's Id. Typo and NoId name no usable verifier,
        /// and Broken reads a property that Right lacks. Refund needs an amount limit and also
        /// either an owner-name check or a code pattern. This text still parses as Ok.
        /// </summary>
        private const string Rules = @"<UserRights>
  <AccessRight id='Open'><Verifier id='AllowVerifier'/></AccessRight>
  <AccessRight id='Close'><Verifier id='DenyVerifier'></Verifier></AccessRight>
  <AccessRight id='Typo'><Verifier id='NoSuchVerifier'/></AccessRight>
  <AccessRight id='NoId'><Verifier/></AccessRight>
  <AccessRight id='AnyOf'>
    <Verifier id='OrVerifier'>
      <Verifier id='SimpleStringVerifier'>
        <Param id='1'><Expression>Amount</Expression></Param>
        <Param id='2'><Relation>start</Relation></Param>
        <Param id='3'><Constant>1</Constant></Param>
      </Verifier>
      <Verifier id='AllowVerifier'/>
    </Verifier>
  </AccessRight>
  <AccessRight id='Supervise'><Verifier id='VerifyByOtherUserVerifier'/></AccessRight>
  <AccessRight id='Confirm'><Verifier id='AskForConfirmationVerifier'/></AccessRight>
  <AccessRight id='Broken'>
    <Verifier id='SimpleStringVerifier'>
      <Param id='1'><Expression>NoSuchProperty</Expression></Param>
      <Param id='2'><Relation>eq</Relation></Param>
      <Param id='3'><Constant>x</Constant></Param>
    </Verifier>
  </AccessRight>
  <AccessRight id='Refund'>
    <Verifier id='AndVerifier'>
      <Verifier id='SimpleDecimalVerifier'>
        <Param id='1'><Expression>Amount</Expression></Param>
        <Param id='2'><Relation>ng</Relation></Param>
        <Param id='3'><Constant>100.50</Constant></Param>
      </Verifier>
      <Verifier id='OrVerifier'>
        <Verifier id='SimpleStringVerifier'>
          <Param id='1'><Expression>Owner.Name</Expression></Param>
          <Param id='2'><Relation>con</Relation></Param>
          <Param id='3'><Constant>Ann</Constant></Param>
        </Verifier>
        <Verifier id='RegExpStringVerifier'>
          <Param id='1'><Expression>Code</Expression></Param>
          <Param id='2'><Constant>^R-\d+$</Constant></Param>
        </Verifier>
      </Verifier>
    </Verifier>
  </AccessRight>
</UserRights>";

        /// <summary>
        /// xunit builds a new class instance for each test, so there is one instance per test. It
        /// is set on every holder that Manager makes, so grants can be compared by reference.
        /// </summary>
        private readonly Details details = new Details();

        [Fact]
        public void ParserReadsCompressedRulesAndRefusesBadInput()
        {
            AccessRightsParsingResult result;
            AccessRightsParser.ReadCompressedXml(Pack(Rules), out result);
            Assert.Equal(AccessRightsParsingResult.Ok, result);

            var log = new CapturingLogger();
            Log.Instance.AddLogger(log);
            try
            {
                // Four ways to fail: text that is not Base64, Base64 of XML never gzipped, an
                // archive whose root is not UserRights, and a regular expression "([" that cannot
                // compile. Each must give Error and a holder that knows no right, not even Open.
                foreach (string bad in new[] { "not base64!", Convert.ToBase64String(Encoding.UTF8.GetBytes(Rules)), Pack("<Other/>"),
                    Pack("<UserRights><AccessRight id='Open'><Verifier id='RegExpStringVerifier'><Param id='1'><Expression>Code</Expression></Param><Param id='2'><Constant>([</Constant></Param></Verifier></AccessRight></UserRights>") })
                {
                    AccessVerifiersHolder holder = AccessRightsParser.ReadCompressedXml(bad, out result);
                    Assert.Equal(AccessRightsParsingResult.Error, result);
                    Assert.Null(holder.GetAccessRightVerifier(new Right("Open")));
                }
            }
            finally
            {
                Log.Instance.RemoveLogger(log);
            }
            // Only the root-tag case is checked by its text. The logger is removed in finally so
            // that later tests do not feed it.
            Assert.Contains("ERROR: Access rights definition error: Root tag 'UserRights' not found.", log.Entries);
        }

        [Fact]
        public void VerifiersGrantAndRefuseByTheirRules()
        {
            SimpleAccessRightsManager manager = Manager(5);

            // Open grants with the holder's details and Close refuses with the Deny message. An
            // unknown or missing verifier id refuses rather than grants.
            Assert.Same(details, manager.HasRight(new Right("Open")));
            Assert.Equal("Access denied.", Assert.Throws<SecurityException>(() => manager.HasRight(new Right("Close"))).Message);
            Assert.Throws<SecurityException>(() => manager.HasRight(new Right("Typo")));
            Assert.Throws<SecurityException>(() => manager.HasRight(new Right("NoId")));
            // A string relation on a non-string value refuses that branch, and the next one grants.
            Assert.Same(details, manager.HasRight(new Right("AnyOf", 1m)));

            // Granted: 100.5 is not above 100.50 and "Annabel" contains "Ann", so the code is
            // never needed.
            Assert.Same(details, manager.HasRight(new Right("Refund", 100.5m, "Annabel", "X-1")));
            // Granted through the other branch: "Bob" fails the name test, but "R-12" matches
            // ^R-\d+$.
            Assert.Same(details, manager.HasRight(new Right("Refund", 10m, "Bob", "R-12")));
            // Refused although the name and the code both pass, because 100.51 exceeds the limit
            // and the And needs every branch.
            Assert.Throws<SecurityException>(() => manager.HasRight(new Right("Refund", 100.51m, "Ann", "R-1")));
            // Refused: "Bob" lacks "Ann", and the $ in the pattern rejects the trailing letter of
            // "R-1a".
            Assert.Throws<SecurityException>(() => manager.HasRight(new Right("Refund", 1m, "Bob", "R-1a")));
            // With no owner and no code, both branches of the Or refuse, and the caller sees an
            // ordinary SecurityException.
            Assert.Throws<SecurityException>(() => manager.HasRight(new Right("Refund", 1m, null, null)));
            // When an expression names a property the right lacks, the message says so instead of
            // giving a plain refusal.
            Assert.StartsWith("Cannot read the value to check:",
                Assert.Throws<SecurityException>(() => manager.HasRight(new Right("Broken"))).Message);
        }

        [Fact]
        public void OtherUserAndConfirmationRulesNeedTheUserKeys()
        {
            SimpleAccessRightsManager manager = Manager(5);
            var right = new Right("Supervise");

            // With no parameters the other-user rule refuses. With only the logged user it names
            // the missing temporary key. The same guid for both users refuses, and two different
            // guids grant.
            Assert.Throws<SecurityException>(() => manager.HasRight(right));
            Assert.Equal("Additional verification parameter 'temporaryAuthorizedUserGuid' is missing.",
                Assert.Throws<SecurityException>(() => manager.HasRight(right, Users("a", null))).Message);
            Assert.Throws<SecurityException>(() => manager.HasRight(right, Users("a", "a")));
            Assert.Same(details, manager.HasRight(right, Users("a", "b")));

            // The confirmation rule accepts the same guid twice, but the temporary key must still
            // be present.
            Assert.Same(details, manager.HasRight(new Right("Confirm"), Users("a", "a")));
            Assert.Throws<SecurityException>(() => manager.HasRight(new Right("Confirm"), Users("a", null)));
        }

        [Fact]
        public void RightsWithoutRulesFallBackToTheirClearanceLevel()
        {
            // Unlisted has no rule, so Right's RequiredClearanceLevel(3) decides. Level 3 grants
            // and level 2 refuses, so a level equal to the requirement is enough.
            Assert.Same(details, Manager(3).HasRight(new Right("Unlisted")));
            Assert.Throws<SecurityException>(() => Manager(2).HasRight(new Right("Unlisted")));
            // A right with no rule and no RequiredClearanceLevel is refused even at level 9.
            Assert.Equal("No appropriate rights available.",
                Assert.Throws<SecurityException>(() => Manager(9).HasRight(new RightWithoutLevel())).Message);
        }

        [Fact]
        public void CompositeFallsBackWithTheParametersAndFactoryUsesTheRegisteredCreator()
        {
            // An empty holder at level 0 refuses Right through the clearance fallback, so every
            // grant in this test must come from the second manager.
            var refusing = new SimpleAccessRightsManager(new AccessVerifiersHolder(), 0);
            var composite = new CompositeAccessRightsManager(refusing, Manager(5));
            // The user dictionary reaches the second manager through the composite. With it
            // Supervise grants, and without it the refusal comes through.
            Assert.Same(details, composite.HasRight(new Right("Supervise"), Users("a", "b")));
            Assert.Throws<SecurityException>(() => composite.HasRight(new Right("Supervise")));

            AccessRightsManagerFactory.Instance.RegisterCreator(new Creator());
            AccessRightsParsingResult result;
            IAccessRightsManager created = AccessRightsManagerFactory.Instance.Create(AccessRightsParser.ReadCompressedXml(Pack(Rules), out result), 4);
            Assert.IsType<SimpleAccessRightsManager>(created);
            // Level 4 meets Right's required 3, so this must not throw. This holder has no details
            // set, so the test checks only that no exception is thrown.
            created.HasRight(new Right("Unlisted"));
            Assert.Throws<SecurityException>(() => created.HasRight(new Right("Close")));
        }

        [Fact]
        public void AHandlerOfTheOverrideEventGrantsWithoutTheUserKeys()
        {
            // Register replaces any aggregator already in RootContainer, so this test starts with
            // no subscribers on the override event.
            RootContainer.Register<IEventAggregator>(new EventAggregator());
            var overrideEvent = RootContainer.Resolve<IEventAggregator>().GetEvent<VerifyByOtherUserEvent>();
            var order = new List<string>();
            // The order list shows that priority 10 runs before priority 1. Only the low handler
            // marks the event handled, and that alone lets Supervise grant without user keys.
            Action<VerifyByOtherUserEventArgs> low = e => { order.Add("low"); e.SetHandled(); };
            Action<VerifyByOtherUserEventArgs> high = e => order.Add("high");
            overrideEvent.Subscribe(low, 1);
            overrideEvent.Subscribe(high, 10);
            try
            {
                Assert.Same(details, Manager(5).HasRight(new Right("Supervise")));
                Assert.Equal(new[] { "high", "low" }, order);
            }
            finally
            {
                // The aggregator is process-wide, so the handlers are removed in finally. The last
                // assert shows that the right is refused again once no handler remains.
                overrideEvent.Unsubscribe(low);
                overrideEvent.Unsubscribe(high);
            }
            Assert.Throws<SecurityException>(() => Manager(5).HasRight(new Right("Supervise")));
        }

        /// <summary>
        /// Parses Rules afresh for each manager, so details set on one holder never reach another.
        /// </summary>
        private SimpleAccessRightsManager Manager(int clearanceLevel)
        {
            AccessRightsParsingResult result;
            AccessVerifiersHolder holder = AccessRightsParser.ReadCompressedXml(Pack(Rules), out result);
            holder.AccessRightGrantedDetails = details;
            return new SimpleAccessRightsManager(holder, clearanceLevel);
        }

        /// <summary>
        /// The logged user's key is always present. A null temporary user leaves its key out
        /// entirely, which is the case the "missing" message reports.
        /// </summary>
        private static Dictionary<string, object> Users(string logged, string temporary)
        {
            var users = new Dictionary<string, object> { { VerifiersAdditionalParamsNames.LoggedCashierGuidKey, logged } };
            if (temporary != null)
            {
                users[VerifiersAdditionalParamsNames.TemporaryAuthorizedCashierGuidKey] = temporary;
            }
            return users;
        }

        /// <summary>
        /// Same packing as the parser expects: UTF-8, then gzip, then Base64. The gzip stream is
        /// closed before ToArray so that its footer is written.
        /// </summary>
        internal static string Pack(string xml)
        {
            using (var memory = new MemoryStream())
            {
                using (var gzip = new GZipStream(memory, CompressionMode.Compress))
                {
                    byte[] bytes = Encoding.UTF8.GetBytes(xml);
                    gzip.Write(bytes, 0, bytes.Length);
                }
                return Convert.ToBase64String(memory.ToArray());
            }
        }

        private class Details : IAccessRightGrantedDetails
        {
            public bool IsGranted { get { return true; } }
        }

        private class Creator : IAccessRightsManagerCreator
        {
            public IAccessRightsManager Create(AccessVerifiersHolder verifiersHolder, int clearanceLevel)
            {
                return new SimpleAccessRightsManager(verifiersHolder, clearanceLevel);
            }
        }

        public class Person
        {
            public string Name { get; set; }
        }

        [RequiredClearanceLevel(3)]
        public class Right : IAccessRight
        {
            /// <summary>
            /// Amount passes through Decimal2 and is rounded half away from zero to two places:
            /// 100.505m would become 100.51, which Refund refuses.
            /// </summary>
            public Right(string id, decimal amount = 0, string owner = null, string code = null)
            {
                Id = id;
                Amount = (Decimal2)amount;
                // A null owner leaves Owner null, so Owner.Name cannot be read for that right.
                Owner = owner == null ? null : new Person { Name = owner };
                Code = code;
            }

            public string Id { get; private set; }
            public IMultiLangString Description { get { return new NonTranslatableString(Id); } }
            public Decimal2 Amount { get; private set; }
            public Person Owner { get; private set; }
            public string Code { get; private set; }
        }

        /// <summary>
        /// Has Unlisted's id but no RequiredClearanceLevel, so the fallback finds no level to
        /// compare.
        /// </summary>
        private class RightWithoutLevel : IAccessRight
        {
            public string Id { get { return "Unlisted"; } }
            public IMultiLangString Description { get { return new NonTranslatableString(Id); } }
        }
    }
}
