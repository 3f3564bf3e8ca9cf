/*
 * Makes every DateTime and DateTime? property in the model be written as UTC and read back marked
 * as UTC. It only walks entity types already in the model, so it must run after they are
 * configured.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Storage.ValueConversion;
using System;

namespace BriteRa.Services.SqlServer.Extensions;

public static class ModelBuilderExtensions
{
    public static void SetUTCConverter(this ModelBuilder modelBuilder)
    {
        // On write, ToUniversalTime shifts a Local value by the machine offset, so 10:00 at UTC+3
        // is stored as 07:00. On read, only Kind is relabelled to Utc, with no shift.
        var dateTimeConverter = new ValueConverter<DateTime, DateTime>(
            v => v.ToUniversalTime(),
            v => DateTime.SpecifyKind(v, DateTimeKind.Utc)
        );

        // Null passes through unchanged in both directions.
        var nullableDateTimeConverter = new ValueConverter<DateTime?, DateTime?>(
            v => v.HasValue ? v.Value.ToUniversalTime() : v,
            v => v.HasValue ? DateTime.SpecifyKind(v.Value, DateTimeKind.Utc) : v
        );

        foreach (var entityType in modelBuilder.Model.GetEntityTypes())
        {
            foreach (var property in entityType.GetProperties())
            {
                if (property.ClrType == typeof(DateTime))
                {
                    property.SetValueConverter(dateTimeConverter);
                }
                else if (property.ClrType == typeof(DateTime?))
                {
                    property.SetValueConverter(nullableDateTimeConverter);
                }
            }
        }
    }
}
