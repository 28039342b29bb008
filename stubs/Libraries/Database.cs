// Stand-in for Jarvis.Database.SQLite: one sqlite-net connection that also fills the models' relations on read.
using SQLite;
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;

namespace Jarvis.Database.SQLite
{
    public interface ISQLiteDatabase
    {
        void CreateTables(params Type[] types);
        List<T> All<T>(Expression<Func<T, bool>> filter = null) where T : new();
        Task<List<T>> AllAsync<T>(Expression<Func<T, bool>> filter = null) where T : new();
        T FirstOrDefault<T>() where T : new();
        Task<T> FirstOrDefaultAsync<T>() where T : new();
        int Add(object item);
        Task<int> AddAsync(object item);
        Task<int> AddRangeAsync(IEnumerable items);
        Task<int> EditAsync(object item);
        Task<int> RemoveAllAsync<T>() where T : new();
        Task RemoveAllTablesAsync();
    }

    /// <summary>
    /// Relations follow one convention: a List&lt;U&gt; property (U a table type) gets the U rows whose column
    /// OwnerType + OwnerPK (e.g. VendaId) holds the owner's key, each with its owner-typed property set back; a
    /// U property gets the U row whose key is in the column PropertyName + U's PK, with that row's lists filled.
    /// </summary>
    public class SQLiteDatabase : ISQLiteDatabase
    {
        readonly SQLiteConnection connection;
        // Every table type used so far; these are the types relations may point to.
        readonly HashSet<Type> tables = new HashSet<Type>();
        // Tables created since the last RemoveAllTablesAsync.
        readonly HashSet<Type> created = new HashSet<Type>();

        /// <summary>The file is LocalApplicationData/folder/fileName. key is not used.</summary>
        public SQLiteDatabase(string fileName, string key, string folder)
        {
            var directory = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolderOption.Create), folder);
            Directory.CreateDirectory(directory);
            connection = new SQLiteConnection(Path.Combine(directory, fileName));
        }

        public void CreateTables(params Type[] types)
        {
            foreach (var type in types)
                Table(type);
        }

        public List<T> All<T>(Expression<Func<T, bool>> filter = null) where T : new()
        {
            Table(typeof(T));
            List<T> items;
            try
            {
                items = filter == null ? connection.Table<T>().ToList() : connection.Table<T>().Where(filter).ToList();
            }
            catch (Exception e) when (filter != null && (e is NotSupportedException || e is SQLiteException))
            {
                items = connection.Table<T>().ToList().Where(filter.Compile()).ToList();
            }
            foreach (var item in items)
                Fill(item, true);
            return items;
        }

        public Task<List<T>> AllAsync<T>(Expression<Func<T, bool>> filter = null) where T : new() => Task.FromResult(All(filter));

        public T FirstOrDefault<T>() where T : new()
        {
            Table(typeof(T));
            var item = connection.Table<T>().FirstOrDefault();
            if (item != null)
                Fill(item, true);
            return item;
        }

        public Task<T> FirstOrDefaultAsync<T>() where T : new() => Task.FromResult(FirstOrDefault<T>());

        /// <summary>sqlite-net writes an AutoIncrement key back into the object.</summary>
        public int Add(object item)
        {
            Table(item.GetType());
            return connection.Insert(item);
        }

        public Task<int> AddAsync(object item) => Task.FromResult(Add(item));

        public Task<int> AddRangeAsync(IEnumerable items) => Task.FromResult(items.Cast<object>().Sum(x => Add(x)));

        public Task<int> EditAsync(object item)
        {
            Table(item.GetType());
            return Task.FromResult(connection.Update(item));
        }

        public Task<int> RemoveAllAsync<T>() where T : new()
        {
            Table(typeof(T));
            return Task.FromResult(connection.DeleteAll<T>());
        }

        /// <summary>Drops the tables; the next call that uses a type creates its table again.</summary>
        public Task RemoveAllTablesAsync()
        {
            foreach (var type in tables)
                connection.DropTable(connection.GetMapping(type));
            created.Clear();
            return Task.CompletedTask;
        }

        void Table(Type type)
        {
            tables.Add(type);
            if (created.Add(type))
                connection.CreateTable(type);
        }

        /// <summary>Fills item's relations; deep = false leaves its single-object properties alone.</summary>
        void Fill(object item, bool deep)
        {
            var type = item.GetType();
            var map = connection.GetMapping(type);
            foreach (var property in type.GetProperties().Where(x => x.CanWrite))
            {
                var propertyType = property.PropertyType;
                if (propertyType.IsGenericType && propertyType.GetGenericTypeDefinition() == typeof(List<>)
                    && tables.Contains(propertyType.GetGenericArguments()[0]))
                {
                    var children = Children(item, map, propertyType.GetGenericArguments()[0]);
                    if (children != null)
                        property.SetValue(item, children);
                }
                else if (deep && tables.Contains(propertyType))
                {
                    var parentMap = connection.GetMapping(propertyType);
                    var column = parentMap.PK == null ? null : map.FindColumn(property.Name + parentMap.PK.Name);
                    if (column == null)
                        continue;
                    Table(propertyType);
                    var parent = connection.Find(column.GetValue(item), parentMap);
                    if (parent != null)
                        Fill(parent, false);
                    property.SetValue(item, parent);
                }
            }
        }

        IList Children(object owner, TableMapping ownerMap, Type childType)
        {
            var childMap = connection.GetMapping(childType);
            var column = ownerMap.PK == null ? null : childMap.FindColumn(ownerMap.MappedType.Name + ownerMap.PK.Name);
            if (column == null)
                return null;
            Table(childType);
            var list = (IList)Activator.CreateInstance(typeof(List<>).MakeGenericType(childType));
            var query = $"select * from \"{childMap.TableName}\" where \"{column.Name}\" = ?";
            foreach (var child in connection.Query(childMap, query, ownerMap.PK.GetValue(owner)))
            {
                foreach (var back in childType.GetProperties().Where(x => x.CanWrite && x.PropertyType == ownerMap.MappedType))
                    back.SetValue(child, owner);
                list.Add(child);
            }
            return list;
        }
    }
}
