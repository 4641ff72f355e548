using Microsoft.EntityFrameworkCore.Migrations;
#nullable disable

namespace Talneren.Loyalty.Processing.Storage.Migrations
{
    public partial class Init : Migration
    {
    }
}
