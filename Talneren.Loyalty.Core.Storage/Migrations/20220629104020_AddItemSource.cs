using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Metadata;
using Microsoft.EntityFrameworkCore.Migrations;
using Npgsql.EntityFrameworkCore.PostgreSQL.Metadata;
using Talneren.Loyalty.Core.Storage;

#nullable disable

namespace Talneren.Loyalty.Core.Storage.Migrations
{
    [DbContext(typeof(DbStorage))]
    [Migration("20220629104020_AddItemSource")]
    public partial class AddItemSource : Migration
    {
    }
}
