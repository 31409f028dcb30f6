/*
 * Builds a filter expression from the Document name and every stored value joined by " or ". For
 * example, Document "d" with values "a" and "b" gives "/d[(a or b)]" followed by a newline.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;


namespace Quarizo {
  public class DocumentFilters : Dictionary<int, String> {
    public String Document;

    public override string ToString() {
      var b = new StringBuilder();
      b.AppendFormat( "/{0}[(", Document );

      for (int i = 0; i < this.Values.Count; ++i) {
        b.Append( this.Values.ToArray()[i] );
        if (i < (this.Values.Count - 1)) {
          b.Append( " or " );
        }
      }

      b.AppendLine( ")]" );

      return b.ToString();
    }

  }
}
