/*
 * Keeps a curve's cached properties as an XML string in the curve's PersistenceBuffer. OpenWriter
 * creates an XmlWriter over a fresh memory stream; CloseWriter flushes it, rewinds the stream and
 * copies its text into Buffer, so nothing reaches the buffer until CloseWriter runs. OpenReader
 * parses Buffer back as UTF-8 and returns false when it is empty, and Delete empties it.
 */
using System;
using System.Text;

namespace Curve.Helper
{
/// <summary>dient zum Zwischenspeichern der Eigenschaften einer Kurve.
/// Serialisiert in einen internen Puffer.</summary>
public class CCurvePropertyCacheT : CCurvePropertyCache
{
  System.IO.Stream stream;

  /// <summary> Puffer (String),<br/>
  /// kann überlagert werden</summary>
  protected virtual String Buffer
  {
    get	{return curve.PersistenceBuffer;}
    set { curve.PersistenceBuffer = value;}
  }


  //----------------------
  public CCurvePropertyCacheT( CCurveData curve)
    : base( curve)
  {
  }

  //----------------------
  protected override String GetName()  { return "Interner Puffer";}

  public override void Delete()
  {
    Buffer = String.Empty;
  }

  protected override void OpenWriter()
  {
    stream = new System.IO.MemoryStream( );
    writer = System.Xml.XmlWriter.Create( stream);
  }

  protected override void CloseWriter()
  {
    if ( writer != null)
    {
      writer.Flush();
      stream.Flush();
      // Without rewinding, ReadToEnd would start after the written data and store an empty string.
      stream.Seek( 0, System.IO.SeekOrigin.Begin);
      using ( var reader = new System.IO.StreamReader( stream))
	Buffer = reader.ReadToEnd();
      writer = null;
    }
  }

  protected override bool OpenReader()
  {
    if ( String.IsNullOrEmpty( Buffer))
      return false;

    var stream = new System.IO.MemoryStream( Encoding.UTF8.GetBytes( Buffer));
    this.reader = System.Xml.XmlReader.Create( stream);
    return true;
  }
}
}
