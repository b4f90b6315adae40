/*
 * Pairs a mutable message string with a System.Drawing color for its text.
 */
using System.Drawing;
namespace Questionnaire.Core.Models
{
    public sealed class MessageModel
    {
        public string Message { get; set; }
        public Color TextColor { get; set; }
    }
}
