/*
 * Builds a fresh PerformanceDbContext for tests on MariaDB, with its connection string taken from
 * the environment or a local default.
 */
using System;
using Microsoft.EntityFrameworkCore;
using Performance.EntityModels;

namespace Performance.Tests
{
    /// <summary>
    /// 测试数据库（scripts/db.sh reset performance_test 建库并写入种子数据）
    /// </summary>
    public static class TestDb
    {
        /// <summary>
        /// PERF_TEST_DB overrides the built-in local connection string, and it is read again on
        /// every access.
        /// </summary>
        public static string ConnectionString =>
            Environment.GetEnvironmentVariable("PERF_TEST_DB")
            ?? "Server=127.0.0.1;Port=3306;Database=performance_test;Uid=perf;Pwd=perf;AllowUserVariables=True;CharSet=utf8mb4";

        public static PerformanceDbContext Context()
        {
            // The server version is fixed here, not detected from the server; each call returns a
            // new context that the caller owns and disposes.
            var options = new DbContextOptionsBuilder<PerformanceDbContext>()
                .UseMySql(ConnectionString, new MariaDbServerVersion(new Version(10, 11)))
                .Options;
            return new PerformanceDbContext(options);
        }
    }
}
