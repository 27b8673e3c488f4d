#!/usr/bin/env python3
# Writes TankTest_Standard.docx, the built-in tank-test report template (TestResultTemplates.resx):
# a content control for each tag ReportGenerator fills, its three checkboxes, the line charts
# chrtBlack and chrtRed, and the custom properties TankTestTemplateVersion and TankTestDocLang.
# Run once after a change: python3 make_template.py
import os
import zipfile

W = 'http://schemas.openxmlformats.org/wordprocessingml/2006/main'
NS = ('xmlns:w="%s" xmlns:r="http://schemas.openxmlformats.org/officeDocument/2006/relationships" '
      'xmlns:wp="http://schemas.openxmlformats.org/drawingml/2006/wordprocessingDrawing" '
      'xmlns:a="http://schemas.openxmlformats.org/drawingml/2006/main" '
      'xmlns:c="http://schemas.openxmlformats.org/drawingml/2006/chart" '
      'xmlns:mc="http://schemas.openxmlformats.org/markup-compatibility/2006" '
      'xmlns:w14="http://schemas.microsoft.com/office/word/2010/wordml" mc:Ignorable="w14"' % W)
ids = iter(range(1, 1000))


def run(text, bold=False, size=None):
    props = ('<w:b/>' if bold else '') + ('<w:sz w:val="%d"/>' % size if size else '')
    return '<w:r>%s<w:t xml:space="preserve">%s</w:t></w:r>' % ('<w:rPr>%s</w:rPr>' % props if props else '', text)


def field(tag):
    return ('<w:sdt><w:sdtPr><w:tag w:val="%s"/><w:id w:val="%d"/></w:sdtPr>'
            '<w:sdtContent>%s</w:sdtContent></w:sdt>' % (tag, next(ids), run('...')))


def checkbox(tag):
    font = '<w:rPr><w:rFonts w:ascii="MS Gothic" w:eastAsia="MS Gothic" w:hAnsi="MS Gothic"/></w:rPr>'
    return ('<w:sdt><w:sdtPr><w:tag w:val="%s"/><w:id w:val="%d"/><w14:checkbox><w14:checked w14:val="0"/>'
            '<w14:checkedState w14:val="2612" w14:font="MS Gothic"/><w14:uncheckedState w14:val="2610" w14:font="MS Gothic"/>'
            '</w14:checkbox></w:sdtPr><w:sdtContent><w:r>%s<w:t>\u2610</w:t></w:r></w:sdtContent></w:sdt>' % (tag, next(ids), font))


def para(*parts):
    return '<w:p>%s</w:p>' % ''.join(parts)


def table(rows):
    cell = '<w:tc><w:tcPr><w:tcW w:w="3000" w:type="dxa"/></w:tcPr><w:p>%s</w:p></w:tc>'
    borders = ''.join('<w:%s w:val="single" w:sz="4" w:space="0" w:color="808080"/>' % b
                      for b in ('top', 'left', 'bottom', 'right', 'insideH', 'insideV'))
    return ('<w:tbl><w:tblPr><w:tblW w:w="0" w:type="auto"/><w:tblBorders>%s</w:tblBorders></w:tblPr>'
            '<w:tblGrid><w:gridCol w:w="3000"/><w:gridCol w:w="3000"/><w:gridCol w:w="3000"/></w:tblGrid>%s</w:tbl>'
            % (borders, ''.join('<w:tr>%s</w:tr>' % ''.join(cell % c for c in r) for r in rows)))


def chart_drawing(title, rid):
    return para('<w:r><w:drawing><wp:inline distT="0" distB="0" distL="0" distR="0">'
                '<wp:extent cx="5760000" cy="2520000"/><wp:docPr id="%d" name="%s" title="%s"/>'
                '<a:graphic><a:graphicData uri="http://schemas.openxmlformats.org/drawingml/2006/chart">'
                '<c:chart r:id="%s"/></a:graphicData></a:graphic></wp:inline></w:drawing></w:r>'
                % (next(ids), title, title, rid))


def chart(title, color):
    def series(idx, name, rgb, dash):
        return ('<c:ser><c:idx val="%d"/><c:order val="%d"/><c:tx><c:v>%s</c:v></c:tx>'
                '<c:spPr><a:ln w="19050"><a:solidFill><a:srgbClr val="%s"/></a:solidFill>%s</a:ln></c:spPr>'
                '<c:marker><c:symbol val="none"/></c:marker>'
                '<c:cat><c:strLit><c:ptCount val="1"/><c:pt idx="0"><c:v>0</c:v></c:pt></c:strLit></c:cat>'
                '<c:val><c:numLit><c:formatCode>General</c:formatCode><c:ptCount val="1"/></c:numLit></c:val>'
                '<c:smooth val="0"/></c:ser>' % (idx, idx, name, rgb, '<a:prstDash val="dash"/>' if dash else ''))
    return ('<?xml version="1.0" encoding="UTF-8" standalone="yes"?>'
            '<c:chartSpace xmlns:c="http://schemas.openxmlformats.org/drawingml/2006/chart" '
            'xmlns:a="http://schemas.openxmlformats.org/drawingml/2006/main">'
            '<c:chart><c:title><c:tx><c:rich><a:bodyPr/><a:p><a:r><a:t>%s</a:t></a:r></a:p></c:rich></c:tx>'
            '<c:overlay val="0"/></c:title><c:autoTitleDeleted val="0"/><c:plotArea><c:layout/>'
            '<c:lineChart><c:grouping val="standard"/><c:varyColors val="0"/>%s%s%s'
            '<c:marker val="1"/><c:axId val="1"/><c:axId val="2"/></c:lineChart>'
            '<c:catAx><c:axId val="1"/><c:scaling><c:orientation val="minMax"/></c:scaling><c:delete val="0"/>'
            '<c:axPos val="b"/><c:tickLblPos val="nextTo"/><c:crossAx val="2"/><c:crosses val="autoZero"/>'
            '<c:auto val="1"/><c:lblAlgn val="ctr"/><c:lblOffset val="100"/><c:tickLblSkip val="10"/>'
            '<c:tickMarkSkip val="10"/></c:catAx>'
            '<c:valAx><c:axId val="2"/><c:scaling><c:orientation val="minMax"/></c:scaling><c:delete val="0"/>'
            '<c:axPos val="l"/><c:majorGridlines/><c:numFmt formatCode="General" sourceLinked="0"/>'
            '<c:tickLblPos val="nextTo"/><c:crossAx val="1"/><c:crosses val="autoZero"/>'
            '<c:crossBetween val="between"/></c:valAx></c:plotArea>'
            '<c:legend><c:legendPos val="b"/><c:overlay val="0"/></c:legend><c:plotVisOnly val="1"/>'
            '<c:dispBlanksAs val="gap"/></c:chart></c:chartSpace>'
            % (title, series(0, 'Measurements', color, False), series(1, 'Reference', '2060C0', False),
               series(2, 'Safety limit', 'E08000', True)))


body = ''.join([
    para(run('Tank test report', bold=True, size=36)),
    para(run('Report number: '), field('txtReportId'), run('    Verification date: '), field('txtVerificationDate')),
    para(run('Site: '), field('txtSiteName')),
    para(run('Address: '), field('txtSiteAddress')),
    para(run('Operator: '), field('txtOperator')),
    para(run('Device: '), field('lblDeviceId'), run('    Calibrated on: '), field('txtDeviceCalibDate')),
    table([
        (run('', bold=True), run('Black', bold=True), run('Red', bold=True)),
        (run('Device serial number'), field('txtBlackDeviceId'), field('txtRedDeviceId')),
        (run('Sensor serial number'), field('txtBlackSensorId'), field('txtRedSensorId')),
        (run('Reference taken'), field('txtBlackRefOnDate') + run(' ') + field('txtBlackRefOnTime'),
         field('txtRedRefOnDate') + run(' ') + field('txtRedRefOnTime')),
        (run('Test measured'), field('txtBlackMeasuredOnDate') + run(' ') + field('txtBlackMeasuredOnTime'),
         field('txtRedMeasuredOnDate') + run(' ') + field('txtRedMeasuredOnTime')),
    ]),
    para(),
    para(run('Tank: '), field('txtTankNodeName'), run('    '), checkbox('chkTankLeakSimulator'), run(' Leak simulator used')),
    table([
        (run('', bold=True), run('Before', bold=True), run('After', bold=True)),
        (run('Tank diameter'), field('txtTankDiameterBefore'), field('txtTankDiameterAfter')),
        (run('Liquid height'), field('txtTankLiquidHeightBefore'), field('txtTankLiquidHeightAfter')),
        (run('Water height'), field('txtTankWaterHeightBefore'), field('txtTankWaterHeightAfter')),
        (run('Depression'), field('txtTankDepressionBefore'), field('txtTankDepressionAfter')),
    ]),
    para(),
    para(run('Conclusion', bold=True)),
    para(checkbox('chkConclusionAllReadingsOK'), run(' All readings are below the safety limit')),
    para(checkbox('chkConclusionNoLeakSignal'), run(' No leak signal')),
    chart_drawing('chrtBlack', 'rIdChartBlack'),
    chart_drawing('chrtRed', 'rIdChartRed'),
    '<w:sectPr><w:pgSz w:w="11906" w:h="16838"/>'
    '<w:pgMar w:top="1134" w:right="1134" w:bottom="1134" w:left="1134" w:header="567" w:footer="567" w:gutter="0"/></w:sectPr>',
])

REL = 'http://schemas.openxmlformats.org/officeDocument/2006/relationships/'
CT = 'application/vnd.openxmlformats-officedocument.'
files = {
    '[Content_Types].xml':
        '<?xml version="1.0" encoding="UTF-8" standalone="yes"?>'
        '<Types xmlns="http://schemas.openxmlformats.org/package/2006/content-types">'
        '<Default Extension="rels" ContentType="application/vnd.openxmlformats-package.relationships+xml"/>'
        '<Default Extension="xml" ContentType="application/xml"/>'
        '<Override PartName="/word/document.xml" ContentType="%swordprocessingml.document.main+xml"/>'
        '<Override PartName="/word/charts/chart1.xml" ContentType="%sdrawingml.chart+xml"/>'
        '<Override PartName="/word/charts/chart2.xml" ContentType="%sdrawingml.chart+xml"/>'
        '<Override PartName="/docProps/custom.xml" ContentType="%scustom-properties+xml"/></Types>' % (CT, CT, CT, CT),
    '_rels/.rels':
        '<?xml version="1.0" encoding="UTF-8" standalone="yes"?>'
        '<Relationships xmlns="http://schemas.openxmlformats.org/package/2006/relationships">'
        '<Relationship Id="rId1" Type="%sofficeDocument" Target="word/document.xml"/>'
        '<Relationship Id="rId2" Type="%scustom-properties" Target="docProps/custom.xml"/></Relationships>' % (REL, REL),
    'word/_rels/document.xml.rels':
        '<?xml version="1.0" encoding="UTF-8" standalone="yes"?>'
        '<Relationships xmlns="http://schemas.openxmlformats.org/package/2006/relationships">'
        '<Relationship Id="rIdChartBlack" Type="%schart" Target="charts/chart1.xml"/>'
        '<Relationship Id="rIdChartRed" Type="%schart" Target="charts/chart2.xml"/></Relationships>' % (REL, REL),
    'word/document.xml':
        '<?xml version="1.0" encoding="UTF-8" standalone="yes"?><w:document %s><w:body>%s</w:body></w:document>' % (NS, body),
    'word/charts/chart1.xml': chart('Black channel', '000000'),
    'word/charts/chart2.xml': chart('Red channel', 'C00000'),
    'docProps/custom.xml':
        '<?xml version="1.0" encoding="UTF-8" standalone="yes"?>'
        '<Properties xmlns="http://schemas.openxmlformats.org/officeDocument/2006/custom-properties" '
        'xmlns:vt="http://schemas.openxmlformats.org/officeDocument/2006/docPropsVTypes">'
        '<property fmtid="{D5CDD505-2E9C-101B-9397-08002B2CF9AE}" pid="2" name="TankTestTemplateVersion"><vt:i4>1</vt:i4></property>'
        '<property fmtid="{D5CDD505-2E9C-101B-9397-08002B2CF9AE}" pid="3" name="TankTestDocLang"><vt:lpwstr>en</vt:lpwstr></property>'
        '</Properties>',
}

out = os.path.join(os.path.dirname(os.path.abspath(__file__)), 'TankTest_Standard.docx')
with zipfile.ZipFile(out, 'w', zipfile.ZIP_DEFLATED) as docx:
    for name, text in files.items():
        docx.writestr(zipfile.ZipInfo(name, (1980, 1, 1, 0, 0, 0)), text.encode('utf-8'), zipfile.ZIP_DEFLATED)
