using System.Windows.Input;

namespace Ralmefen.SafeId.Base.Extensions
{
    public static class CommandExtensions
    {
        public static void Execute(this ICommand command)
        {
            command.Execute(null);
        }
    }
}
