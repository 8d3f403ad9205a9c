/*
 * Logger contract: text methods for info, debug, error and warning, plus two overloads for
 * exceptions.
 */
using System;

namespace Common.Logging.Interfaces {
  public interface ILog {
    void Info(String text);
    void Debug(String text);
    void Error(String text);
    void Exception(Exception exception);
    void Exception(String text);
    void Warning(String text);
  }
}
