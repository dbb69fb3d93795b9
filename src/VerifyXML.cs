/*
 * Defines a severity-tagged issue type for XML checks, while Verify ignores its path and always
 * returns true.
 */
using UnityEngine;

public class VerifyXML {

  #region classes

  public class Issue {
    public enum Severity {
      INFO,
      WARNING,
      ERROR
    }

    public Severity severity;
    public string description;

    public Issue(Severity _severity, string _description) {
      severity = _severity;
      description = _description;
    }

    /// <summary>
    /// Prints the severity name in brackets before the text, such as "[ERROR] description".
    /// </summary>
    public override string ToString() {
      return string.Format("[{0}] {1}", severity, description);
    }
  }

  #endregion

  public static bool Verify(string outputPath = null) {
    return true;
  }
}
