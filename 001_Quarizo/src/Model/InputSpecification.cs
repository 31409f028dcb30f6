using System;
using System.Xml.Serialization;

namespace Quarizo.Model
{
   /// <summary>
   /// A basic structure used to describe a response from an external data provider.
   /// </summary>
   public class InputSpecification
   {
      /// <summary>
      /// MIME-type identifier for the element.
      /// </summary>
      private String mimeType;

      /// <summary>
      /// Uri or path of the backend associated with the element, if any.
      /// </summary>
      private String source;



      ///<summary>
      ///MIMETYPE
      ///</summary>
      [XmlElement("type")]
      public String MimeType
      {
         get { return mimeType; }
         set { mimeType = value; }
      }

      /// <summary>
      /// Source of input
      /// </summary>
      [XmlElement("src")]
      public String Source
      {
         get { return source; }
         set { source = value; }
      }


      /// <summary>
      /// Parameterless constructor for serialization
      /// </summary>
     public  InputSpecification() { }

     /// <summary>
     /// Sopurce with mime type
     /// </summary>
     /// <param name="type">mime type</param>
     public InputSpecification(String type):this(type, null){}

     /// <summary>
     /// Stoe the mimetype and source
     /// </summary>
     /// <param name="type">mimetype</param>
     /// <param name="src">source</param>
     public InputSpecification(String type, String src)
      {
         this.mimeType = type;
         this.source = src;
      }
    


      /// <summary>
      /// Gets the hash code for this object.
      /// </summary>
      /// <returns>hash code</returns>
      public override int GetHashCode()
      {
         if (this.mimeType != null)
         {
            // A null source adds 1 in place of its hash. The sum wraps on overflow in the default
            // unchecked context. For example, a mime hash of 10 with no source gives 11.
            return this.mimeType.GetHashCode() + (this.source == null ? 1 : this.source.GetHashCode());
         }
         else
         {
            // Without a mime type, every instance hashes to 1 whatever its source. This still
            // agrees with Equals, since equal instances both have a null mime type.
            return 1;
         }
      }


      /// <summary>
      /// Determines if this object equals another object.
      /// </summary>
      /// <param name="obj">The other object</param>
      /// <returns>If the other object is equal.</returns>
      public override bool Equals(object obj)
      {
         InputSpecification other = obj as InputSpecification;
         // Null and objects of other types are never equal.
         if (other == null)
         {
            return false;
         }

         // Two nulls count as equal here, and strings compare case-sensitively.
         return Object.Equals(this.mimeType, other.mimeType) && Object.Equals(this.source, other.source);
      }

     
      
   }
}
