/*
 * Wraps one lazily opened sqlite-net connection behind a single lock, so every read and write runs
 * one at a time through Run. Each call first registers the row type's mapping with ImplicitPK, so
 * a property named Id serves as the primary key, and then runs its query on the shared connection.
 */
using SQLite;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;

namespace Mailroom.Core.Services
{
    /// <summary>
    /// The local SQLite database (sqlite-net). Rows are keyed by their Id property. The
    /// ensureTable flag creates the row's table before writing to it.
    /// </summary>
    public static class LocalDatabaseService
    {
        private static readonly object sync = new object();
        private static SQLiteConnection connection;
        private static string databasePath;

        /// <summary>
        /// The database file; the program sets it at start, before the first query.
        /// </summary>
        public static string DatabasePath
        {
            get { return databasePath; }
            set
            {
                lock (sync)
                {
                    // Closing here makes the next Run open a connection on the new path instead of
                    // the old file.
                    connection?.Close();
                    connection = null;
                    databasePath = value;
                }
            }
        }

        private static TResult Run<TResult, TRow>(Func<SQLiteConnection, TResult> action)
        {
            lock (sync)
            {
                if (connection == null)
                {
                    connection = new SQLiteConnection(databasePath);
                }
                // Registers TRow with ImplicitPK before the action runs, so Id acts as the key for
                // Update, Delete and InsertOrReplace.
                connection.GetMapping(typeof(TRow), CreateFlags.ImplicitPK);
                return action(connection);
            }
        }

        /// <summary>
        /// Creates the table when missing; with migrate, also adds the row's new columns to an
        /// existing one.
        /// </summary>
        public static void CreateTable<T>(bool migrate = true) where T : new()
        {
            Run<int, T>(db =>
            {
                // With migrate false the schema is only created when GetTableInfo finds no
                // columns, that is when the table is absent; an existing table is left as it is.
                if (migrate || db.GetTableInfo(db.GetMapping<T>().TableName).Count == 0)
                {
                    db.CreateTable<T>(CreateFlags.ImplicitPK);
                }
                return 0;
            });
        }

        public static T FindFirst<T>() where T : new()
        {
            return Run<T, T>(db => db.Table<T>().FirstOrDefault());
        }

        public static T FindFirst<T>(Expression<Func<T, bool>> predicate) where T : new()
        {
            return Run<T, T>(db => db.Table<T>().Where(predicate).FirstOrDefault());
        }

        public static List<T> FindAll<T>() where T : new()
        {
            return Run<List<T>, T>(db => db.Table<T>().ToList());
        }

        public static List<T> FindAll<T>(Expression<Func<T, bool>> predicate) where T : new()
        {
            return Run<List<T>, T>(db => db.Table<T>().Where(predicate).ToList());
        }

        public static void Add<T>(T row) where T : new()
        {
            // Insert does not replace a row that already has this Id, unlike InsertOrReplace.
            Run<int, T>(db => db.Insert(row));
        }

        public static void Update<T>(T row) where T : new()
        {
            Run<int, T>(db => db.Update(row));
        }

        public static void InsertOrReplace<T>(T row, bool ensureTable = false) where T : new()
        {
            // ensureTable uses the cheap no-migrate check, so writing a new row type works without
            // an earlier CreateTable call.
            if (ensureTable) CreateTable<T>(false);
            Run<int, T>(db => db.InsertOrReplace(row));
        }

        public static void Delete<T>(T row, bool ensureTable = false) where T : new()
        {
            if (ensureTable) CreateTable<T>(false);
            Run<int, T>(db => db.Delete(row));
        }

        public static void DeleteAll<T>(List<T> rows) where T : new()
        {
            // All deletes run under one hold of the lock; an empty list deletes nothing.
            Run<int, T>(db => rows.Sum(row => db.Delete(row)));
        }
    }
}
