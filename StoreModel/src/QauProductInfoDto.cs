/*
 * Holds only a ProductIdCountDict, the same string-to-string map that QauDto carries.
 */
using System.Collections.Generic;

namespace Store.Model
{
    public class QauProductInfoDto
    {
        public QauProductInfoDto()
        {
             
        }

       public Dictionary<string,string> ProductIdCountDict {get;set;}
    }
}
