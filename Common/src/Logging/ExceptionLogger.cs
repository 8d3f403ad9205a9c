/*
 * Formats an exception as readable multi-line text: type, message, source, help link, stack trace,
 * the nested inner exceptions and the Data entries. Inner exceptions are formatted recursively,
 * each level indented deeper than its parent.
 */
using System;
using System.Collections;

/**
  * Diese klasse schreibt exceptions in einer lesbaren art in
  * einen string raus.
  */
namespace Common.Logging{
  public class ExceptionLogger {
    #region private exception methods
    /// <summary>
    /// Writes each entry as "Key: k  Value: v" with no separator between entries, and prints null
    /// values as the word null.
    /// </summary>
    private static string getDictionaryContent (IDictionary dict) {
      String returnValue = "";
      foreach (Object obj in dict.Keys) {
        if (dict [obj] == null) {
          returnValue += "Key: " + obj + "  Value: null";
        }
        else {
          returnValue += "Key: " + obj + "  Value: " + dict [obj].ToString ();
        }
      }
      return returnValue;
    }
    #endregion
    #region public exception methods
    public static string getExceptionStringForLogging (Exception ex){
      return getExceptionStringForLoggingInt(ex, "");
    }

    /// <summary>
    /// The inner exception is formatted first with four more spaces of indent, while this level's
    /// fields get two more. So the top "Exception" starts at column 0 with its fields at 2, and the
    /// inner "Exception" starts at 4 with its fields at 6. Data text carries no indent.
    /// </summary>
    private static string getExceptionStringForLoggingInt (Exception ex,string indent) {
      String exceptionName = "";
      if (ex.GetType () != null) {
        exceptionName = ex.GetType ().FullName;
      }

      // Shown when there is no inner exception, which also ends the recursion.
      String innerE = indent + "  null";
      if (ex.InnerException != null) {
        innerE = getExceptionStringForLoggingInt ( ex.InnerException,indent+"    ");
      }

      String data = indent+"  null";
      if (ex.Data != null) {
        data = getDictionaryContent ( ex.Data );
      }

      String returnValue = indent + "Exception\n";
      indent = indent + "  ";
      returnValue = returnValue +indent + "Type: " + exceptionName + "\n";
      returnValue = returnValue +indent + "Message: " + ex.Message + "\n";
      returnValue = returnValue +indent + "Source: " + ex.Source + "\n";
      returnValue = returnValue +indent + "HelpLink: " + ex.HelpLink + "\n";
      returnValue = returnValue +indent + "StackTrace:\n" + ex.StackTrace + "\n\n";
      returnValue = returnValue +indent + "innerException:\n" + innerE + "\n";
      returnValue = returnValue +indent + "Data: " + data;
      return returnValue;
    }
    #endregion
  }
}
