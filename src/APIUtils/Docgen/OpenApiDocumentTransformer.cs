/*
 * Fills blank summaries and descriptions of OpenAPI operations from markdown files named after
 * each operation id, looked up in the folder given to the constructor. ApplyMarkdown changes the
 * document in place and leaves any field that already has text untouched.
 */
using System.Text;
using Microsoft.AspNetCore.OpenApi;
using Microsoft.OpenApi.Models;

namespace APIUtils.Docgen
{
    public class OpenApiDocumentTransformer
    {
        private readonly string _markdownFolder;

        public OpenApiDocumentTransformer(string markdownFolder)
        {
            _markdownFolder = markdownFolder;
        }

        public void ApplyMarkdown(OpenApiDocument document)
        {
            // A missing folder makes the call do nothing rather than fail.
            if (!Directory.Exists(_markdownFolder))
                return;

            foreach (var path in document.Paths)
            {
                foreach (var operation in path.Value.Operations)
                {
                    var operationId = operation.Value.OperationId;

                    if (string.IsNullOrWhiteSpace(operationId))
                        continue;

                    var markdownFile = Path.Combine(_markdownFolder, operationId + ".md");

                    if (!File.Exists(markdownFile))
                        continue;

                    var markdown = File.ReadAllText(markdownFile, Encoding.UTF8);

                    // The first line becomes the summary and the rest becomes the description. For
                    // a file holding "Get users", a newline, then "Lists all.", the summary is
                    // "Get users" and the description is that newline followed by "Lists all.".
                    if (string.IsNullOrWhiteSpace(operation.Value.Summary))
                        operation.Value.Summary = markdown.Split("\n")[0];

                    if (string.IsNullOrWhiteSpace(operation.Value.Description))
                    {
                        // With no line break, IndexOf gives -1 and the description is set to
                        // empty.
                        var lineBreak = markdown.IndexOf('\n');
                        operation.Value.Description =
                            lineBreak >= 0 ? markdown.Substring(lineBreak) : string.Empty;
                    }
                }
            }
        }
    }
}
