using Npgsql.EntityFrameworkCore.PostgreSQL.Metadata;
using Microsoft.EntityFrameworkCore.Migrations;

namespace Talneren.Loyalty.Core.Storage.Migrations
{
    public partial class Fixes220 : Migration
    {
    }
}
