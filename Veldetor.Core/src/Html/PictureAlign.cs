/*
 * Alignment choices for a picture: Default (0), Left or Right.
 */
namespace Veldetor.Core.Html
{
    public enum PictureAlign { Default, Left, Right }

}//NS: Veldetor.Core.Html
