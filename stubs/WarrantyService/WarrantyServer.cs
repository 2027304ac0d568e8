// Stand-in for the warranty web service that the app asks at http://warranty.example/api/auto/{serial}:
// looks the serial up in warranty.json and answers with its sale and whether its warranty still runs.
using System;
using System.IO;
using System.Linq;
using System.Text.Json;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;

namespace WarrantyService
{
    public record Sale(string Serial, string Brand, string Product, DateTime DateOfSale, int WarrantyMonths);

    public static class WarrantyServer
    {
        public static void Main(string[] args) => Build(args).Run();

        public static WebApplication Build(string[] args)
        {
            var sales = JsonSerializer.Deserialize<Sale[]>(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "warranty.json")),
                new JsonSerializerOptions(JsonSerializerDefaults.Web));
            var app = WebApplication.Create(args);
            app.MapGet("/api/auto/{serial}", (string serial) =>
            {
                var sale = sales.FirstOrDefault(s => s.Serial == serial);
                if (sale == null)
                    return Results.Text("");
                var end = sale.DateOfSale.AddMonths(sale.WarrantyMonths);
                var mark = end >= DateTime.Today ? "tick" : "close";
                return Results.Json(new
                {
                    sale.Brand,
                    SN = sale.Serial,
                    sale.Product,
                    DOS = sale.DateOfSale.ToString("yyyy-MM-dd"),
                    ED = $"{end:yyyy-MM-dd}<img src='/warranty/img/{mark}.png' />"
                });
            });
            return app;
        }
    }
}
