/*
 * Declares navigation-hook interfaces, one parameterless and one with a typed parameter, plus a
 * screen-mode enum.
 */
namespace Integrador.View.Control
{
    public interface INavigationAware
    {
        void OnNavigatedTo();
        void OnNavigatedFrom();
    }

    public interface INavigationAware<TParametro>
    {
        void OnNavigatedTo(TParametro parametro);
        void OnNavigatedFrom();
    }

    public enum ModeScreen
    {
        /// <summary>
        /// Numbering starts at 1, so an uninitialized ModeScreen field holds 0, which matches no
        /// member.
        /// </summary>
        Visualizacao  = 1,
        Insert        = 2
    }
}
