/*
 * A person's name in three parts, each cleaned by CleanDataService.Clean, and formatted with the
 * surname first.
 */
using System.Text;

using Talneren.Loyalty.Processing.Domain.Services;

namespace Talneren.Loyalty.Processing.Domain;

public class Name
{
    public string? FirstName { get; protected set; }
    public string? Surname { get; protected set; }
    public string? MiddleName { get; protected set; }

    public Name(string firstName, string surname, string middleName = "")
    {
        FirstName = CleanDataService.Clean(firstName);
        Surname = CleanDataService.Clean(surname);
        MiddleName = CleanDataService.Clean(middleName);
    }

    public override string ToString()
    {
        var sb = new StringBuilder(32);

        // Joins surname, first name and middle name with single spaces and skips empty parts; when
        // the surname is empty the result starts with a space, as in " Anna".
        if (!string.IsNullOrEmpty(Surname))
            sb.Append(Surname);

        if (!string.IsNullOrEmpty(FirstName))
        {
            sb.Append(" ");
            sb.Append(FirstName);
        }

        if (!string.IsNullOrEmpty(MiddleName))
        {
            sb.Append(" ");
            sb.Append(MiddleName);
        }

        return sb.ToString();
    }

    protected Name()
    {
    }
}
