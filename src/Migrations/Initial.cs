using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace IxvoLio.LowCodeService.Migrations
{
    /// <inheritdoc />
    public partial class Initial : Migration
    {
        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Keep this order: MySQL refuses to drop a table another table still references, so
            // any referencing table must go first.
            migrationBuilder.DropTable(
                name: "LowCode_Design");

            migrationBuilder.DropTable(
                name: "LowCode_Field");

            migrationBuilder.DropTable(
                name: "LowCode_Group");

            migrationBuilder.DropTable(
                name: "LowCode_Table");

            migrationBuilder.DropTable(
                name: "LowCode_Package");
        }
    }
}
