namespace Core.AccessRights
{
  /// <summary>
  /// Klasa z nazwami argumentów z listy additionalParams
  /// </summary>
  public static class VerifiersAdditionalParamsNames
  {
    /// <summary>
    /// Values under both keys are read as cashier id strings and compared exactly.
    /// </summary>
    public const string LoggedCashierGuidKey = "loggedUserGuid";
    public const string TemporaryAuthorizedCashierGuidKey = "temporaryAuthorizedUserGuid";
  }
}
