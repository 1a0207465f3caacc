/*
 * A serializable list of DocumentTemplate objects with no members of its own.
 */
using System;
using System.Collections.Generic;

namespace TreehouseModel
{
    [Serializable()]
    public class DocumentTemplateList : List<DocumentTemplate>
    {

    };
}
