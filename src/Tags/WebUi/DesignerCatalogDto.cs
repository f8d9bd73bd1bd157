using System.Collections.Generic;

namespace FenbeRen.Tags.WebUi;

internal sealed record DesignerCatalogDto(IReadOnlyList<DesignerNodeDto> nodes);
