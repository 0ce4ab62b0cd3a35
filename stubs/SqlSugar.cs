// Stand-in for SqlSugarCore (not served here): the set-up LowCodeService runs, and a filtered read of one table over MySqlConnector.
using System.Globalization;
using System.Linq.Expressions;
using MySqlConnector;

namespace SqlSugar;

public enum DbType { MySql }

public class ConnectionConfig
{
    public DbType DbType { get; set; }
    public string ConnectionString { get; set; }
    public bool IsAutoCloseConnection { get; set; }
}

public class SugarParameter(string parameterName, object value)
{
    public string ParameterName { get; } = parameterName;
    public object Value { get; } = value;
}

public class AopProvider
{
    public Action<string, SugarParameter[]> OnLogExecuting { get; set; }
    public Action<Exception> OnError { get; set; }
}

public class QueryFilterProvider
{
    internal List<LambdaExpression> TableFilters { get; } = new();

    public QueryFilterProvider AddTableFilter<T>(Expression<Func<T, bool>> expression)
    {
        TableFilters.Add(expression);
        return this;
    }
}

public interface ISqlSugarClient
{
    List<T> Queryable<T>() where T : new();
}

public class SqlSugarClient(ConnectionConfig config) : ISqlSugarClient
{
    public QueryFilterProvider QueryFilter { get; } = new();
    public AopProvider Aop { get; } = new();

    /// <summary>The rows of the table named like T that pass every table filter of a type T is assignable to.</summary>
    public List<T> Queryable<T>() where T : new()
    {
        var conditions = new List<string>();
        var pars = new List<SugarParameter>();
        foreach (var filter in QueryFilter.TableFilters.Where(f => f.Parameters[0].Type.IsAssignableFrom(typeof(T))))
        {
            // Only filters of the form property == value are read here; SqlSugar translates other
            // filter expressions too.
            if (filter.Body is not BinaryExpression { NodeType: ExpressionType.Equal, Left: MemberExpression member } body)
            {
                throw new NotSupportedException(filter.ToString());
            }
            var name = $"@{member.Member.Name}{pars.Count}";
            pars.Add(new SugarParameter(name, Expression.Lambda(body.Right).Compile().DynamicInvoke()));
            conditions.Add($"`{member.Member.Name}` = {name}");
        }
        var sql = $"SELECT * FROM `{typeof(T).Name}`" + (conditions.Count > 0 ? " WHERE " + string.Join(" AND ", conditions) : "");
        Aop.OnLogExecuting?.Invoke(sql, pars.ToArray());
        try
        {
            using var connection = new MySqlConnection(config.ConnectionString);
            connection.Open();
            using var command = new MySqlCommand(sql, connection);
            command.Parameters.AddRange(pars.Select(p => new MySqlParameter(p.ParameterName, p.Value)).ToArray());
            using var reader = command.ExecuteReader();
            var rows = new List<T>();
            while (reader.Read())
            {
                var row = new T();
                for (var i = 0; i < reader.FieldCount; i++)
                {
                    var property = typeof(T).GetProperty(reader.GetName(i));
                    property?.SetValue(row, reader.IsDBNull(i) ? null
                        : Convert.ChangeType(reader.GetValue(i), Nullable.GetUnderlyingType(property.PropertyType) ?? property.PropertyType));
                }
                rows.Add(row);
            }
            return rows;
        }
        catch (MySqlException ex)
        {
            Aop.OnError?.Invoke(ex);
            throw;
        }
    }
}

/// <summary>One client for the whole process; its set-up action runs once, when it is made.</summary>
public class SqlSugarScope : SqlSugarClient
{
    public SqlSugarScope(ConnectionConfig config, Action<SqlSugarClient> configAction) : base(config) => configAction(this);
}

public static class UtilMethods
{
    /// <summary>The statement with each parameter's value written in place of its name, longest names first.</summary>
    public static string GetNativeSql(string sql, SugarParameter[] pars)
    {
        foreach (var p in pars.OrderByDescending(p => p.ParameterName.Length))
        {
            sql = sql.Replace(p.ParameterName, p.Value switch
            {
                null or DBNull => "NULL",
                bool b => b ? "1" : "0",
                string or Guid or DateTime => $"'{Convert.ToString(p.Value, CultureInfo.InvariantCulture).Replace("'", "''")}'",
                _ => Convert.ToString(p.Value, CultureInfo.InvariantCulture)
            });
        }
        return sql;
    }
}
