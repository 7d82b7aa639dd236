/*
 * Pairs OCR text with a list of tags as one payload, with no initialization.
 */
using Mailroom.Core.Models.Data.Tag;
using System.Collections.Generic;

namespace Mailroom.Core.Models.Data.OcrSuggestedTagsPayload
{
    public class mOcrSuggestedTagsPayload
    {
        public string Ocr { get; set; }
        public List<mTag> Tags { get; set; }
    }
}
