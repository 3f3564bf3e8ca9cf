/*
 * Base EF Core context that closes its database connection if it is still open before handing off
 * to EF Core's own disposal, for both synchronous and asynchronous disposal. The `_disposed` flag
 * makes the closing step run at most once.
 */
using System;
using System.Threading.Tasks;
using Microsoft.EntityFrameworkCore;

namespace BriteRa.Services.SqlServer.Contexts;

public class BaseDbContext : Microsoft.EntityFrameworkCore.DbContext 
{
    #region Dispose Logic

    private bool _disposed;

    public BaseDbContext() : base() { }

    public BaseDbContext(Microsoft.EntityFrameworkCore.DbContextOptions options) : base(options) { }

    ~BaseDbContext()
    {
        // The finalizer passes false, so only the flag is set and no managed objects such as the
        // connection are touched.
        Dispose(false);
    }

    public override void Dispose()
    {
        // This runs before base.Dispose because the close step reads Database, which a disposed
        // context rejects with ObjectDisposedException.
        Dispose(true);
        GC.SuppressFinalize(this);  // Finalizer'ı iptal et
        base.Dispose();
    }

    public override ValueTask DisposeAsync()
    {
        Dispose(true);
        GC.SuppressFinalize(this);  // Finalizer'ı iptal et
        return base.DisposeAsync();
    }

    protected virtual void Dispose(bool disposing)
    {
        if (_disposed) return;

        if (disposing)
        {
            // Serbest bırakılacak yönetilen kaynaklar burada serbest bırakılmalı
            try
            {
                // Only an open connection is closed, and a closed or broken one is left as it is.
                if (Database.GetDbConnection().State == System.Data.ConnectionState.Open)
                {
                    Database.CloseConnection();
                }
            }
            catch (ObjectDisposedException)
            {
                // Context zaten dispose edildi.
            }
        }

        _disposed = true;
    }

    #endregion
}
