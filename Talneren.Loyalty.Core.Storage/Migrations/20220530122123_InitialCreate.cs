using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Metadata;
using Microsoft.EntityFrameworkCore.Migrations;

namespace Talneren.Loyalty.Core.Storage.Migrations
{
    [DbContext(typeof(DbStorage))]
    [Migration("20220530122123_InitialCreate")]
    public partial class InitialCreate : Migration
    {
    }
}
