using System;

namespace Curve
{
public abstract class Log
{
  public static event EventHandler SetError;

  static bool check = true;

  /// muss vor dem ersten Zeichnenvorgang gerufen werden!
  /// prüft, ob der CurveData.Log intern eingehengt wurde.
  public static void CheckErrorLog()
{
  // Warns only once per process; the flag is never reset.
  if ( SetError == null && check)
  {
    // es wurde kein ErrorHandler gesetzt
    check = false;  // nur einmal melden!
    System.Windows.Forms.MessageBox.Show( "Hinweis: Curve.Log.SetError Handler einhängen!");
  }
}

  
  public static void Error( Exception ex)
{
  // Without a handler, errors are silently dropped.
  if ( SetError != null)
    SetError( ex, EventArgs.Empty);
}

 /// <summary>
 /// The message itself is passed as the sender.
 /// </summary>
 public static void Error( String msg)
{
  if ( SetError != null)
    SetError( msg, new EventArgs());
}

}
}
