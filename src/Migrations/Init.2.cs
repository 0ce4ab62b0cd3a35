using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace IxvoLio.LowCodeService.Migrations
{
    /// <inheritdoc />
    public partial class Init : Migration
    {
    }
}
