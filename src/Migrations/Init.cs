/*
 * Reverses the initial schema migration: its Down step drops the nine LowCode_ tables one after
 * another, removing every row they hold.
 */
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace IxvoLio.LowCodeService.Migrations
{
    public partial class Init : Migration
    {
        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Field-level tables are dropped first, before the group, table and package tables.
            migrationBuilder.DropTable(
                name: "LowCode_ApplyField");

            migrationBuilder.DropTable(
                name: "LowCode_Field");

            migrationBuilder.DropTable(
                name: "LowCode_ApplyFieldGroup");

            migrationBuilder.DropTable(
                name: "LowCode_Table");

            migrationBuilder.DropTable(
                name: "LowCode_ApplyTable");

            migrationBuilder.DropTable(
                name: "LowCode_Package");

            migrationBuilder.DropTable(
                name: "LowCode_ApplyTableGroup");

            migrationBuilder.DropTable(
                name: "LowCode_PackageGroup");

            // LowCode_Apply is dropped last, after every table whose name starts with Apply.
            migrationBuilder.DropTable(
                name: "LowCode_Apply");
        }
    }
}
