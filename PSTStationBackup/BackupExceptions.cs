/*
 * Defines exception types that differ only by type name. Each derives directly from
 * System.Exception and adds no fields or logic, so a caller can tell these failures apart only by
 * catching each type separately. All but two take a single message string and pass it unchanged to
 * the base constructor, which exposes it as Message. None of them offers an inner-exception
 * constructor, so a wrapped cause cannot be attached through these constructors.
 */
namespace PSTStationBackup
{
    using System;
    using System.Runtime.CompilerServices;

    public class CreateProfileException : System.Exception
    {
        /// <summary>
        /// Passes text straight through; for a null text the base class reports its own default
        /// message instead.
        /// </summary>
        public CreateProfileException(string text): base(text)
        {
        }
    }

    public class AddSourcePSTException : System.Exception
    {
        public AddSourcePSTException(string text): base(text)
        {
        }
    }

    public class DeleteProfileException : System.Exception
    {
        public DeleteProfileException(string text): base(text)
        {
        }
    }

    public class CanNotCreateBackupDirectoryException : System.Exception
    {
        public CanNotCreateBackupDirectoryException(string text): base(text)
        {
        }
    }

    public class CanNotAddPSTSourceException : System.Exception
    {
        public CanNotAddPSTSourceException(string text): base(text)
        {
        }
    }

    public class CanNotCopyFolderException : System.Exception
    {
        public CanNotCopyFolderException(string text): base(text)
        {
        }
    }

    /// <summary>
    /// Has the same shape as its siblings and does not stop or roll back any work itself, so what
    /// happens when it is thrown depends entirely on the catching code.
    /// </summary>
    public class HaltJobException : System.Exception
    {
        public HaltJobException(string text): base(text)
        {
        }
    }

    public class PSTDoesNotExistException : System.Exception
    {
        public PSTDoesNotExistException(string text): base(text)
        {
        }
    }

    public class PSTNotAccessibleException : System.Exception
    {
        public PSTNotAccessibleException(string text): base(text)
        {
        }
    }

    public class CannotInitializeMAPIException : System.Exception
    {
        public CannotInitializeMAPIException(string text): base(text)
        {
        }
    }

    public class CannotGetMAPISessionException : System.Exception
    {
        public CannotGetMAPISessionException(string text): base(text)
        {
        }
    }

    public class CannotGetMAPIMsgStorePtrException : System.Exception
    {
        public CannotGetMAPIMsgStorePtrException(string text): base(text)
        {
        }
    }

    /// <summary>
    /// Is separate from CanNotAddPSTSourceException and CannotAddPSTToProfile, and none of these
    /// derives from another, so a catch clause for one does not catch the others.
    /// </summary>
    public class CannotAddPSTFileException : System.Exception
    {
        public CannotAddPSTFileException(string text): base(text)
        {
        }
    }

    public class ErrorWhileEmptyingTargetPSTException : System.Exception
    {
        public ErrorWhileEmptyingTargetPSTException(string text): base(text)
        {
        }
    }

    public class ErrorWhileGettingFolderBackupStatusPSTException : System.Exception
    {
        public ErrorWhileGettingFolderBackupStatusPSTException(string text): base(text)
        {
        }
    }

    public class ErrorBackupFolderRoutinesFailureException : System.Exception
    {
        public ErrorBackupFolderRoutinesFailureException(string text): base(text)
        {
        }
    }

    public class ErrorCountElementsRoutinesFailureException : System.Exception
    {
        public ErrorCountElementsRoutinesFailureException(string text): base(text)
        {
        }
    }

    public class CanNotDeleteBackupFileException : System.Exception
    {
        public CanNotDeleteBackupFileException(string text): base(text)
        {
        }
    }

    public class CanNotCopyOriginalFileException : System.Exception
    {
        public CanNotCopyOriginalFileException(string text): base(text)
        {
        }
    }

    public class MigrateFileAlreadyExistsException : System.Exception
    {
        public MigrateFileAlreadyExistsException(string text): base(text)
        {
        }
    }

    public class SourcePSTAlreadyInUNICODEFormatException : System.Exception
    {
        public SourcePSTAlreadyInUNICODEFormatException(string text): base(text)
        {
        }
    }

    public class ErrorRenamingNewPersonalFolderNameException : System.Exception
    {
        /// <summary>
        /// Takes no message and passes none to the base class, so Message falls back to the
        /// framework's default text, which names the type.
        /// </summary>
        public ErrorRenamingNewPersonalFolderNameException()
        {
        }
    }

    public class NotEnoughFreeSpaceException : System.Exception
    {
        public NotEnoughFreeSpaceException(string text): base(text)
        {
        }
    }

    public class DemoLimitExceededException : System.Exception
    {
        /// <summary>
        /// Also carries no message; the explicit base() call behaves the same as the implicit call
        /// in the constructor above.
        /// </summary>
        public DemoLimitExceededException(): base()
        {
        }
    }

    public class ErrorWhileInsertingTargetPSTToProfileException : System.Exception
    {
        public ErrorWhileInsertingTargetPSTToProfileException(string text): base(text)
        {
        }
    }

    /// <summary>
    /// Has no Exception suffix in its name, yet it is an ordinary exception type like the rest and
    /// is thrown and caught the same way.
    /// </summary>
    public class SourceAndTargetAreSameFile : System.Exception
    {
        public SourceAndTargetAreSameFile(string text): base(text)
        {
        }
    }

    public class CannotAddPSTToProfile : System.Exception
    {
        public CannotAddPSTToProfile(string text): base(text)
        {
        }
    }
}
