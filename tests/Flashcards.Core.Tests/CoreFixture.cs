/*
 * Builds the core for tests much as the app starts it: each TestApplicationData gets its own home
 * under the temp folder and serves assets from fresh copies, and CoreTestBase connects the data
 * manager there before making the repositories and study service over one persistence object.
 */
using System;
using System.IO;
using Flashcards.Core;
using Flashcards.Core.Persistence;
using Flashcards.Core.Repositories;
using Flashcards.Core.Services;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>The app's folders in a new home, with the shipped main.db as its asset.</summary>
public class TestApplicationData : ApplicationData
{
    readonly string root = Path.Combine(Path.GetTempPath(), "flashcards-tests", Guid.NewGuid().ToString("N"));

    public TestApplicationData()
    {
        // Personal folder paths resolve from HOME on Unix, so the files and preferences written
        // later land here; because HOME is shared by the whole process, the assembly turns off
        // parallel tests.
        Environment.SetEnvironmentVariable("HOME", root);
        Directory.CreateDirectory(TemporaryRootFolder);
    }

    public override string DataRootFolder => Path.Combine(root, "Flashcards");
    public override string TemporaryRootFolder => Path.Combine(DataRootFolder, "tmp");

    public override string GetFullPathInAssetsFolder(string relativePath)
    {
        var path = Path.Combine(TemporaryRootFolder, relativePath);
        // Overwrites any earlier copy, so each call hands back the file as shipped.
        File.Copy(Path.Combine(AppContext.BaseDirectory, "Assets", relativePath), path, true);
        return path;
    }

    public override void ResetMemoization() { }
}

/// <summary>The core joined as the app's OnCreate joins it, on a fresh copy of main.db.</summary>
public abstract class CoreTestBase
{
    protected readonly QuestionRepository Questions;
    protected readonly StudyService Study;

    protected CoreTestBase()
    {
        var persistence = new DSPersistence();
        new DataManager(new TestApplicationData(), persistence).Connect();
        Questions = new QuestionRepository(persistence);
        Study = new StudyService(Questions, new AnswerRepository(persistence));
    }
}
