using System.IO.Compression;
using System.Text.Json;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;

namespace Panda.Monitor.Infrastructure;

/// <summary>
/// wwwroot下各行的上传文件：保存、删除、zip导出(含manifest.json)与导入
/// </summary>
public static class StoredFiles
{
    public static string Dir(IWebHostEnvironment env, string area) => Path.Combine(env.WebRootPath ?? Path.Combine(env.ContentRootPath, "wwwroot"), area);

    public static List<int> Ids(string ids) => (ids ?? "").Split(',', StringSplitOptions.RemoveEmptyEntries).Select(int.Parse).ToList();

    public static T To<T>(object row) => JsonSerializer.Deserialize<T>(JsonSerializer.Serialize(row));

    public static string NewName(string name) => Guid.NewGuid().ToString("N") + Path.GetExtension(name);

    public static async Task<string> Save(IFormFile file, string dir)
    {
        Directory.CreateDirectory(dir);
        var name = NewName(file.FileName);
        using var fs = File.Create(Path.Combine(dir, name));
        await file.CopyToAsync(fs);
        return name;
    }

    public static async Task Upsert<T>(this BaseDBContext db, T form, IFormFile file, string dir) where T : class, IStoredFile, new()
    {
        var row = form.ID > 0 ? await db.FindAsync<T>(form.ID) : db.Add(new T()).Entity;
        var old = row.FileName;
        db.Entry(row).CurrentValues.SetValues(form);
        row.FileName = file == null ? old : await Save(file, dir);
        if (file != null && old != null) File.Delete(Path.Combine(dir, old));
        await db.SaveChangesAsync();
    }

    static Task<List<T>> ByIds<T>(BaseDBContext db, string ids) where T : class, IStoredFile
    {
        var list = Ids(ids);
        return db.Set<T>().Where(r => list.Contains(r.ID)).ToListAsync();
    }

    public static async Task Delete<T>(this BaseDBContext db, string ids, string dir) where T : class, IStoredFile
    {
        var rows = await ByIds<T>(db, ids);
        rows.ForEach(r => File.Delete(Path.Combine(dir, r.FileName ?? "-")));
        db.RemoveRange(rows);
        await db.SaveChangesAsync();
    }

    public static async Task<Stream> Zip<T>(this BaseDBContext db, string ids, string dir) where T : class, IStoredFile
    {
        var rows = await ByIds<T>(db, ids);
        var ms = new MemoryStream();
        using (var zip = new ZipArchive(ms, ZipArchiveMode.Create, true))
        {
            foreach (var r in rows.Where(r => File.Exists(Path.Combine(dir, r.FileName ?? "-")))) zip.CreateEntryFromFile(Path.Combine(dir, r.FileName), r.FileName);
            await JsonSerializer.SerializeAsync(zip.CreateEntry("manifest.json").Open(), rows);
        }
        ms.Position = 0;
        return ms;
    }

    public static async Task Unzip<T>(this BaseDBContext db, IFormFile file, string dir) where T : class, IStoredFile
    {
        using var zip = new ZipArchive(file.OpenReadStream());
        var rows = JsonSerializer.Deserialize<List<T>>(zip.GetEntry("manifest.json").Open());
        Directory.CreateDirectory(dir);
        foreach (var r in rows)
        {
            var entry = zip.GetEntry(r.FileName ?? "-");
            (r.ID, r.FileName) = (0, entry == null ? null : NewName(r.FileName));
            entry?.ExtractToFile(Path.Combine(dir, r.FileName));
        }
        db.AddRange(rows);
        await db.SaveChangesAsync();
    }
}
