/*
 * Logger singleton that names its channel Other.Tutorial when it is constructed.
 */
using UnityEngine;

public sealed class TutorialLogger : LoggerSingleton<TutorialLogger> {
 public TutorialLogger()
  : base() {
  SetLoggerName("Other.Tutorial");
 }
}
