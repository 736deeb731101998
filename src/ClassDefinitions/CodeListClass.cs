using System.Collections.Generic;
using ZalriViaTimeAndPlace.TimeDP;

namespace ClassDefinitions
{
    /// <summary>
    /// A company's list of codes used when documenting work on a site.
    /// </summary>
    public class CodeListClass
    {
        /// <summary>
        /// The ID of a code list that does not exist.
        /// </summary>
        public const long IdWhenNotSet = -1;

        /// <summary>
        /// What a code documents, stored as a smallint.
        /// </summary>
        public enum TypeOfDocumentation : short
        {
            Point = 0,
            Line = 1,
            Area = 2
        }

        /// <summary>
        /// One code of the list.
        /// </summary>
        public class SingleCodeList
        {
            public string Category { get; set; }
            public string Description { get; set; }
            public string Code { get; set; }
            public TypeOfDocumentation TypeOfDocumentation { get; set; }
            public string UserComments { get; set; }
        }

        public CodeListClass(long id)
        {
            ID = id;
            CodeLists = new List<SingleCodeList>();
        }

        public long ID { get; set; }
        public string Name { get; set; }
        public long CompanyIDOwner { get; set; }
        public DateTimeDP LastChanged { get; set; }
        public List<SingleCodeList> CodeLists { get; set; }

        public void Add(SingleCodeList code)
        {
            CodeLists.Add(code);
        }
    }
}
