/*
 * Groups a CustomItem list and a CustomTagItem list, both created empty so neither starts null.
 */
using System.Collections.Generic;

namespace AppClient.Code.Models
{
    public class CRMContent
    {
        public List<CustomItem> CustomList = new List<CustomItem>();
        public List<CustomTagItem> CustomTagList = new List<CustomTagItem>();
    }
}
