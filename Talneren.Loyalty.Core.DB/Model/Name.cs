/*
 * Holds a person's name parts, passes each through CleanDataService.Clean on construction, and
 * formats them surname first for display.
 */
using System.Text;
using Talneren.Loyalty.Core.DB.Service;

#pragma warning disable 8618

namespace Talneren.Loyalty.Core.DB.Model
{
    public class Name
    {
        public string? FirstName { get; protected set; }

        public string? Surname { get; protected set; }

        public string MiddleName { get; protected set; }

        /// <summary>
        /// MiddleName defaults to an empty string, which Clean returns unchanged; a part with no
        /// letters, such as "123", becomes null.
        /// </summary>
        public Name(string? firstName, string? surname, string? middleName = "")
        {
            FirstName = CleanDataService.Clean(firstName);
            Surname = CleanDataService.Clean(surname);
            MiddleName = CleanDataService.Clean(middleName);
        }

        /// <summary>
        /// Joins the non-empty parts in surname, first, middle order, e.g. Surname "Smith" and
        /// FirstName "John" give "Smith John"; with no surname the result starts with a space.
        /// </summary>
        public override string ToString()
        {
            StringBuilder result = new StringBuilder(32);

            if (!string.IsNullOrEmpty(Surname))
            {
                result.Append(Surname);
            }

            if (!string.IsNullOrEmpty(FirstName))
            {
                result.Append(" ");
                result.Append(FirstName);
            }

            if (!string.IsNullOrEmpty(MiddleName))
            {
                result.Append(" ");
                result.Append(MiddleName);
            }

            return result.ToString();
        }

        protected Name()
        {
        }
    }
}
