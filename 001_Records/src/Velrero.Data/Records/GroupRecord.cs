/*
 * Maps one group row and creates groups through the velrero.groups_create database function. The
 * int that function returns comes back in a SingleResult, which is 0 if no row is returned.
 */
namespace Velrero.Data.Records
{
	using Velrero.Data.Database;

	public sealed class GroupRecord
	{
		public int Id { get; set; }
		public string Name { get; set; } = string.Empty;
		public string? Description { get; set; }

		public static Task<DB.SingleResult<int>> Create(string name, string description)
		{
			return DB.QuerySingleAsync<int>(
				"SELECT velrero.groups_create(@Name, @Description);",
				new { Name = name, Description = description });
		}
	}
}
