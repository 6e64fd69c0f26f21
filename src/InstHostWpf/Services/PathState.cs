/*
 * Outcomes of the install folder check that PathValidationService sets.
 */
namespace InstHostWpf.Services
{
    public enum PathState
    {
        Correct,
        FolderNotFound,
        Incorrect,
        NotEnoughMemory
    }
}
