/*
 * Maps accounts from the velrero schema and wraps the database functions that manage them. Static
 * methods load records from the v_accounts view or create an account, and instance methods act on
 * the loaded record's AccountName, so a record must be loaded or have AccountName set before
 * calling them. Every call goes through DB.QuerySingleAsync or DB.QueryListAsync and returns the
 * DB result wrapper rather than throwing on its own. Only ChangeCurrentPassword alters shared
 * connection state, by handing the new password to DB after a successful change.
 */
namespace Velrero.Data.Records
{
	using Velrero.Data.Database;

	public sealed class AccountRecord
	{
		public int Id { get; set; }
		public string AccountName { get; set; } = string.Empty;
		public string? FirstName { get; set; }
		public string? LastName { get; set; }
		/// <summary>
		/// Trim removes the joining space when one name is missing, so FirstName null and LastName
		/// "Lee" gives "Lee", and both missing gives an empty string.
		/// </summary>
		public string FullName => $"{FirstName} {LastName}".Trim();
		public string? Email { get; set; }
		public string? PhoneNumber { get; set; }
		public string? Department { get; set; }
		public string? JobTitle { get; set; }
		public string? AccountLocusWms { get; set; }
		public string? AccountLocusTerminal { get; set; }
		public string[] Groups { get; set; } = [];
		public string[] GrantedPermissions { get; set; } = [];
		public DateTime? CreatedAt { get; set; }
		public bool Superadmin { get; set; }
		public DateTime? UpdatedAt { get; set; }
		public bool IsEnabled { get; set; }

		/// <summary>
		/// Takes the first letter of the first and last space-separated parts of FullName: "Ada
		/// Lovelace" gives "AL", "Mary Ann Smith" gives "MS", a lone "Ada" gives "A", and an empty
		/// FullName gives an empty string.
		/// </summary>
		public string Initials
		{
			get
			{
				var initials = string.Empty;
				if (!string.IsNullOrEmpty(FullName))
				{
					var nameParts = FullName.Split(' ');
					initials = (nameParts.Length == 1)
						? nameParts[0][0].ToString()
						: nameParts[0][0] + nameParts[^1][0].ToString();
				}

				return initials;
			}
		}

		/// <summary>
		/// Returns at most one row because of LIMIT 1, matched on the exact account_name.
		/// </summary>
		public static Task<DB.SingleResult<AccountRecord>> Get(string accountName)
		{
			return DB.QuerySingleAsync<AccountRecord>(
				"SELECT * FROM velrero.v_accounts WHERE account_name = @account_name LIMIT 1;",
				new { account_name = accountName });
		}

		/// <summary>
		/// Resolves the account for the database session itself, without any name parameter.
		/// </summary>
		public static Task<DB.SingleResult<AccountRecord>> GetCurrentAccount()
		{
			return DB.QuerySingleAsync<AccountRecord>(
				"SELECT * FROM velrero.current_account_get();");
		}

		public async Task<DB.SingleResult<bool>> ChangeCurrentPassword(string password)
		{
			var result = await DB.QuerySingleAsync<bool>(
				"SELECT velrero.current_account_change_password(@Password);",
				new { Password = password });
			// The password is switched only when the call succeeded and the function returned
			// true.
			if (result.Success && result.Item)
			{
				DB.UsePassword(password); // the session's later connections log in with the new password
			}

			return result;
		}

		public static Task<DB.Result<AccountRecord>> GetAll()
		{
			return DB.QueryListAsync<AccountRecord>(
				"SELECT * FROM velrero.v_accounts;");
		}

		/// <summary>
		/// Returns the int produced by velrero.accounts_create; argument order in the SQL differs
		/// from the method's parameter order.
		/// </summary>
		public static Task<DB.SingleResult<int>> Create(string firstName, string lastName, string accountName, string password)
		{
			return DB.QuerySingleAsync<int>(
				"SELECT velrero.accounts_create(@AccountName, @Password, @FirstName, @LastName);",
				new { AccountName = accountName, Password = password, FirstName = firstName, LastName = lastName });

		}

		/// <summary>
		/// Acts on this record's AccountName and, unlike ChangeCurrentPassword, leaves the
		/// session's login password unchanged.
		/// </summary>
		public Task<DB.SingleResult<bool>> ChangePassword(string password)
		{
			return DB.QuerySingleAsync<bool>(
				"SELECT velrero.accounts_password_change(@AccountName, @Password);",
				new { AccountName, Password = password });
		}

		public Task<DB.SingleResult<bool>> Disable()
		{
			return DB.QuerySingleAsync<bool>(
				"SELECT velrero.accounts_disable(@AccountName);",
				new { AccountName });
		}

		public Task<DB.SingleResult<bool>> Enable()
		{
			return DB.QuerySingleAsync<bool>(
				"SELECT velrero.accounts_enable(@AccountName);",
				new { AccountName });
		}

		public Task<DB.SingleResult<bool>> SetSuperAdmin(bool value)
		{
			return DB.QuerySingleAsync<bool>(
				"SELECT velrero.accounts_access_superadmin(@AccountName, @Value);",
				new { AccountName, Value = value });
		}

		/// <summary>
		/// Writes only first name, last name and department; Email, PhoneNumber and JobTitle are
		/// not saved by this method.
		/// </summary>
		public Task<DB.SingleResult<bool>> SavePersonalInformation()
		{
			return DB.QuerySingleAsync<bool>(
				"UPDATE velrero.accounts SET first_name = @FirstName, last_name = @LastName, department = @Department, updated_at = NOW() WHERE account_name = @AccountName RETURNING TRUE;",
				new { AccountName, FirstName, LastName, Department }
			);
		}

		/// <summary>
		/// Saves both linked account fields together, so a null property clears its column.
		/// </summary>
		public Task<DB.SingleResult<bool>> SaveLinkedAccounts()
		{
			return DB.QuerySingleAsync<bool>(
				"UPDATE velrero.accounts SET account_locus_wms = @AccountLocusWms, account_locus_terminal = @AccountLocusTerminal, updated_at = NOW() WHERE account_name = @AccountName RETURNING TRUE;",
				new { AccountName, AccountLocusWms, AccountLocusTerminal });
		}

		public Task<DB.SingleResult<bool>> AddPermission(string permission)
		{
			return DB.QuerySingleAsync<bool>(
				"SELECT velrero.accounts_access_add(@AccountName, @Permission);",
				new { AccountName, Permission = permission });
		}

		public Task<DB.SingleResult<bool>> RemovePermission(string permission)
		{
			return DB.QuerySingleAsync<bool>(
				"SELECT velrero.accounts_access_remove(@AccountName, @Permission);",
				new { AccountName, Permission = permission });
		}

		/// <summary>
		/// Removes the account identified by AccountName; the loaded object itself is left
		/// unchanged.
		/// </summary>
		public Task<DB.SingleResult<bool>> Delete()
		{
			return DB.QuerySingleAsync<bool>(
				"SELECT velrero.accounts_delete(@AccountName); ",
				new { AccountName });
		}
	}
}
