namespace ElvaVio.OfficeConnect.Reporting.Clients.Excel.TaskPane
{
   using ElvaVio.Reporting.DataAdapter;

   /// <summary>
   /// One entry of the side panel's element list, as built by <see cref="ElementInfoHelper"/>.
   /// </summary>
   internal class ElementInfo
   {
      public ReportElementIdentity Id { get; set; }

      /// <summary>
      /// Display text: the type name and the element name in the review display format.
      /// </summary>
      public string Name { get; set; }

      public int SortOrder { get; set; }

      public double SecondarySortOrder { get; set; }

      public string TypeName { get; set; }

      public string ElementName { get; set; }

      public string Description { get; set; }

      public bool IsInjected { get; set; }

      public bool IsRelativeTime { get; set; }

      public bool IsAbsoluteTime { get; set; }

      public bool IsGroupMember { get; set; }
   }
}
