/*
 * EF Core migration that creates five tables with the same two columns and drops them again on
 * rollback. Up builds each table in a loop over the names array. Down drops each table by its
 * literal name.
 */
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace IxvoLio.LowCodeService.Migrations
{
    /// <inheritdoc />
    public partial class Initial : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Created in the reverse of the order that Down drops them in.
            foreach (var name in new[] { "LowCode_Package", "LowCode_Table", "LowCode_Group", "LowCode_Field", "LowCode_Design" })
            {
                // Each Id is a Guid stored as char(36), the length of a hyphenated Guid string,
                // and the primary key name is "PK_" plus the table name, for example
                // "PK_LowCode_Field".
                migrationBuilder.CreateTable(
                    name: name,
                    columns: table => new
                    {
                        Id = table.Column<Guid>(type: "char(36)", nullable: false, collation: "ascii_general_ci"),
                        Name = table.Column<string>(type: "longtext", nullable: true)
                    },
                    constraints: table => table.PrimaryKey("PK_" + name, x => x.Id));
            }
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Each literal here must match a name in Up's array, or rollback fails or leaves that
            // table behind.
            migrationBuilder.DropTable(
                name: "LowCode_Design");

            migrationBuilder.DropTable(
                name: "LowCode_Field");

            migrationBuilder.DropTable(
                name: "LowCode_Group");

            migrationBuilder.DropTable(
                name: "LowCode_Table");

            // LowCode_Package, the first table Up creates, is dropped last.
            migrationBuilder.DropTable(
                name: "LowCode_Package");
        }
    }
}
