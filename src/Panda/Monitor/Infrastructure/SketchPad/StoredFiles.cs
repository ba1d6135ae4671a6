/*
 * Stores uploaded files for rows of type T under wwwroot/<area>, each under a fresh GUID name that
 * the row's FileName points to. Upsert loads or adds the row, writes any new upload to disk, then
 * copies the form's values onto the row and saves. Delete removes the files and then the rows.
 * Export zips the files together with a manifest.json of the rows, and Import reads such a zip
 * back, giving each row a new file name and ID 0.
 */
using System.IO.Compression;
using System.Text.Json;
using Microsoft.AspNetCore.Http;

namespace Panda.Monitor.Infrastructure;

public class StoredFiles<T>(BaseDBContext db, string area) where T : StoredFile, new()
{
    protected readonly BaseDBContext _db = db;
    /// <summary>
    /// The folder is created when the object is constructed; CreateDirectory returns the existing
    /// folder if it is already there.
    /// </summary>
    private readonly string _dir = Directory.CreateDirectory(Path.Combine(Directory.GetCurrentDirectory(), "wwwroot", area)).FullName;

    /// <summary>
    /// A null name maps to "-", because Path.Combine throws on a null argument.
    /// </summary>
    protected string FilePath(string name) => Path.Combine(_dir, name ?? "-");

    /// <summary>
    /// Only the extension survives: "plan.png" becomes 32 hex digits followed by ".png".
    /// </summary>
    protected static string NewName(string name) => Guid.NewGuid().ToString("N") + Path.GetExtension(name);

    protected async Task Upsert<R>(R form) where R : StoredFile, new()
    {
        var row = form.ID > 0 ? await _db.FindAsync<R>(form.ID) : _db.Add(new R()).Entity;
        // The stored name is kept when the form brings no new file; the block below replaces it
        // when one is uploaded.
        form.FileName = row.FileName;
        if (form.File != null)
        {
            using var fs = File.Create(FilePath(form.FileName = NewName(form.File.FileName)));
            await form.File.CopyToAsync(fs);
        }
        // SetValues copies the form's property values, FileName included, onto the tracked row.
        _db.Entry(row).CurrentValues.SetValues(form);
        await _db.SaveChangesAsync();
    }

    /// <summary>
    /// Each piece of ids goes through int.Parse, so a non-numeric piece throws.
    /// </summary>
    private IQueryable<T> ByIds(string ids) => _db.Set<T>().Where(r => HistoryData.Split(ids).Select(int.Parse).Contains(r.ID));

    protected Task Delete(string ids)
    {
        // Files are removed first, and ByIds is queried again for the row delete.
        foreach (var r in ByIds(ids)) File.Delete(FilePath(r.FileName));
        return _db.RemoveWhere(ByIds(ids));
    }

    public async Task<Stream> Export(string ids)
    {
        var rows = await ByIds(ids).ToListAsync();
        var ms = new MemoryStream();
        // leaveOpen is true so the MemoryStream stays usable after the archive is disposed, which
        // writes its directory.
        using (var zip = new ZipArchive(ms, ZipArchiveMode.Create, true))
        {
            // A row whose file is missing still goes into the manifest but gets no zip entry.
            foreach (var r in rows.Where(r => File.Exists(FilePath(r.FileName))))
                zip.CreateEntryFromFile(FilePath(r.FileName), r.FileName);
            await JsonSerializer.SerializeAsync(zip.CreateEntry("manifest.json").Open(), rows);
        }
        // The stream is rewound so the caller reads it from the start.
        ms.Position = 0;
        return ms;
    }

    public Task Import(IFormFile file)
    {
        using var zip = new ZipArchive(file.OpenReadStream());
        // The manifest entry must exist; GetEntry returns null otherwise and Open then throws.
        var rows = JsonSerializer.Deserialize<List<T>>(zip.GetEntry("manifest.json").Open());
        foreach (var r in rows)
        {
            // A row with no matching entry gets FileName null. ID is reset to 0, which Upsert also
            // treats as a new row.
            var entry = zip.GetEntry(r.FileName ?? "-");
            (r.ID, r.FileName) = (0, entry == null ? null : NewName(r.FileName));
            entry?.ExtractToFile(FilePath(r.FileName));
        }
        return _db.Save([.. rows]);
    }
}
