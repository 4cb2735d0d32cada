using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;
using System.Reflection;

namespace PELDEBEX.ServerCluster.Database
{
    /// <summary>
    /// Loads values and entities through an Access. Each public property of an entity maps to the
    /// column named CV + the property's name, in any case; columns with no property are skipped.
    /// </summary>
    public class EntityDao
    {
        /// <summary>
        /// The first column of the first row as a T. SQL NULL, such as the SUM of no rows, gives
        /// default(T).
        /// </summary>
        public static T Load<T>(Access access, string sql, Parameters parameters, int timeout)
        {
            using (var command = access.CreateCommand(sql, parameters, timeout))
            {
                return (T)ToType(command.ExecuteScalar(), typeof(T));
            }
        }

        /// <summary>
        /// For a simple T (Guid, number, string) the first column of each row, else each row mapped
        /// onto a new T.
        /// </summary>
        public static IList<T> LoadAll<T>(Access access, string sql, Parameters parameters, int timeout)
        {
            return LoadAll<T>(access, int.MaxValue, sql, parameters, timeout);
        }

        /// <summary>
        /// As LoadAll, but stops after the first top rows.
        /// </summary>
        internal static IList<T> LoadAll<T>(Access access, int top, string sql, Parameters parameters, int timeout)
        {
            var simple = typeof(T).IsValueType || typeof(T) == typeof(string);
            var list = new List<T>();
            using (var command = access.CreateCommand(sql, parameters, timeout))
            using (var reader = command.ExecuteReader())
            {
                var columns = Enumerable.Range(0, reader.FieldCount)
                    .Select(i => Properties(typeof(T)).FirstOrDefault(p => string.Equals("CV" + p.Name, reader.GetName(i), StringComparison.OrdinalIgnoreCase)))
                    .ToArray();
                while (list.Count < top && reader.Read())
                    list.Add(simple ? (T)ToType(reader.GetValue(0), typeof(T)) : ToEntity<T>(reader, columns));
            }
            return list;
        }

        internal static PropertyInfo[] Properties(Type type)
        {
            return type.GetProperties(BindingFlags.Instance | BindingFlags.Public);
        }

        /// <summary>
        /// The record as a new T; columns holds the property of each column, or null to skip it.
        /// </summary>
        private static T ToEntity<T>(IDataRecord record, PropertyInfo[] columns)
        {
            var entity = Activator.CreateInstance<T>();
            for (var i = 0; i < columns.Length; i++)
            {
                if (columns[i] != null)
                    columns[i].SetValue(entity, ToType(record.GetValue(i), columns[i].PropertyType));
            }
            return entity;
        }

        /// <summary>
        /// The provider's value as the given type: text to Guid, DateTime or enum, integer to bool
        /// or int.
        /// </summary>
        private static object ToType(object value, Type type)
        {
            if (value == null || value is DBNull)
                return type.IsValueType ? Activator.CreateInstance(type) : null;
            if (type.IsInstanceOfType(value))
                return value;
            if (type == typeof(Guid))
                return Guid.Parse(value.ToString());
            if (type.IsEnum)
                return Enum.Parse(type, value.ToString());
            return Convert.ChangeType(value, type, CultureInfo.InvariantCulture);
        }
    }

    /// <summary>
    /// Reads and writes the table named after T. Enum properties are written by name, and rows are
    /// soft-deleted through CVisRemoved.
    /// </summary>
    public class EntityDao<T> where T : new()
    {
        private static readonly string Table = typeof(T).Name;
        private static readonly PropertyInfo IdProperty = typeof(T).GetProperty("Id");

        /// <summary>
        /// The row with this id, or null.
        /// </summary>
        public static T Read(Access access, Guid id)
        {
            var parameters = new Parameters();
            parameters.Add("@id", id);
            return LoadAll(access, "SELECT * FROM " + Table + " WHERE CVid = @id", parameters, ConnectionTimeout.DefaultTimeout).FirstOrDefault();
        }

        /// <summary>
        /// Gives an empty Id a new Guid, stamps Timestamp with the current UTC time where T has one,
        /// and inserts every property. Returns the Id.
        /// </summary>
        public static Guid Insert(Access access, T entity)
        {
            if ((Guid)IdProperty.GetValue(entity) == Guid.Empty)
                IdProperty.SetValue(entity, Guid.NewGuid());
            var timestamp = typeof(T).GetProperty("Timestamp");
            if (timestamp != null)
                timestamp.SetValue(entity, DateTime.UtcNow);

            var properties = EntityDao.Properties(typeof(T));
            var parameters = new Parameters();
            foreach (var property in properties)
            {
                var value = property.GetValue(entity);
                parameters.Add("@" + property.Name, value is Enum ? value.ToString() : value);
            }
            var sql = string.Format("INSERT INTO {0} ({1}) VALUES ({2})", Table,
                                    string.Join(", ", properties.Select(p => "CV" + p.Name)),
                                    string.Join(", ", properties.Select(p => "@" + p.Name)));
            access.ExecuteCommand(sql, parameters);
            return (Guid)IdProperty.GetValue(entity);
        }

        /// <summary>
        /// Soft-deletes the row: it stays, with CVisRemoved = 1.
        /// </summary>
        public static void Delete(Access access, Guid id)
        {
            var parameters = new Parameters();
            parameters.Add("@id", id);
            access.ExecuteCommand("UPDATE " + Table + " SET CVisRemoved = 1 WHERE CVid = @id", parameters);
        }

        public static void Delete(Access access, T entity)
        {
            Delete(access, (Guid)IdProperty.GetValue(entity));
        }

        /// <summary>
        /// Every row, removed ones too.
        /// </summary>
        public static IList<T> LoadAll(Access access, int timeout)
        {
            return LoadAll(access, "SELECT * FROM " + Table, null, timeout);
        }

        public static IList<T> LoadAll(Access access, string sql, Parameters parameters, int timeout)
        {
            return EntityDao.LoadAll<T>(access, sql, parameters, timeout);
        }

        /// <summary>
        /// At most top rows of the SQL's result.
        /// </summary>
        public static IList<T> LoadAll(Access access, int top, string sql, Parameters parameters, int timeout)
        {
            return EntityDao.LoadAll<T>(access, top, sql, parameters, timeout);
        }
    }
}
