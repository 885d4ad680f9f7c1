using System;

namespace AppClient.Test
{
    /// <summary>
    /// A row of MasterDetailPage1's menu: Id 1 opens Page1, any
    /// other opens a new TargetType.
    /// </summary>
    public class MasterDetailPage1MenuItem
    {
        public int Id { get; set; }
        public string Title { get; set; }
        public Type TargetType { get; set; }
    }
}
