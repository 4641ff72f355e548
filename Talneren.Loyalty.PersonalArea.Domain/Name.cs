/*
 * Holds a first name, surname and middle name, each passed through the Clean extension at
 * construction so only letters, spaces, hyphens and apostrophes survive. ToString joins them
 * surname first.
 */
using System;
using System.Text;
using Talneren.Loyalty.PersonalArea.Domain.Service;

namespace Talneren.Loyalty.PersonalArea.Domain
{
    public class Name
    {
        public string FirstName { get; protected set; }

        public string Surname { get; protected set; }

        public string MiddleName { get; protected set; }

        public Name(string firstName,
            string surname,
            string middleName = "")
        {
            FirstName = firstName.Clean();
            Surname = surname.Clean();
            MiddleName = middleName.Clean();
        }

        /// <summary>
        /// Each part after the surname is preceded by a space; for example Surname Petrov,
        /// FirstName Ivan and an empty MiddleName give "Petrov Ivan".
        /// </summary>
        public override string ToString()
        {
            var builder = new StringBuilder(32);
            if (!String.IsNullOrEmpty(Surname)) builder.Append(Surname);
            if (!String.IsNullOrEmpty(FirstName))
            {
                builder.Append(" ");
                builder.Append(FirstName);
            }

            if (!String.IsNullOrEmpty(MiddleName))
            {
                builder.Append(" ");
                builder.Append(MiddleName);
            }

            return builder.ToString();
        }

        protected Name() { }
    }
}
