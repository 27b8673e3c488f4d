#!/usr/bin/python3
"""Stand-in for the vendor's Extranet update web service (what WebserviceInterface talks to).

Plain HTTP + JSON on 127.0.0.1:8090; the answer is computed from the request and from the
catalogue of the images the FTP stand-in (stubs/Ftp) serves.

Catalogue: every *.txt file in $UPDATES_DIR/catalogue (default /tmp/melvivik-updates/catalogue),
read on each request, so tests drop in their own file. One entry a line, words split by blanks,
'#' starts a comment:
    pcb <PcbSerialId>                                      a registered PCB serial id
    <imageType> <deviceType> <version> <filePath> <fileName> [<targetFilePath> [<targetFileName> [<tempFileName>]]]
imageType is a GARRALIA.SharedClasses.Enums.UpdateImageType name, deviceType a DeviceType name;
the file lies at $UPDATES_DIR/ftp/<filePath>/<fileName>.

Requests:
  GET  /                                  200 (reachability)
  GET  /pcbSerialIdRegistered?pcbSerialId=<id>   -> true | false
  POST /updateRequest  {"deviceInfo": {...GARRALIADeviceInfo...}, "requestingSoftwareInfo": {...},
        "updatingSoftwareInfo": {...}, "environment": "Test", "force": false, ...}
    -> {"status": "SUCCESS", "message": "", "objects": [UpdateRequestResponse]}
       UpdateRequestResponse = {"isValid", "statusCode", "friendlyMessage", "updateImages": [UpdateImage]}
An image is listed when its deviceType is the device's p_DeviceType and its version is newer than
the device's version of that image type (the field below), or when "force" is true; image types
without such a field are listed only when forced. A device type that no image lists answers
isValid false, statusCode "NODEVICE".
Usage: extranet_server.py UPDATES_DIR FTP_USER FTP_PASSWORD
"""
import glob
import json
import os
import sys
from http.server import BaseHTTPRequestHandler, ThreadingHTTPServer
from urllib.parse import parse_qs, urlparse

UPDATES_DIR, FTP_USER, FTP_PASSWORD = sys.argv[1:4]
DEVICE_VERSION_FIELDS = {
    "Firmware": ("p_FirmwareVersionNo", "firmwareVersionNo"),
    "FirmwareFpga": ("p_FpgaVersionNo",),
    "Kernel": ("p_KernelVersionNo",),
    "Uboot": ("p_UbootVersionNo",),
    "ExecProgram": ("p_WebServiceVersionNo",),
    "UpdateTool": ("p_UpdatePackageVersionNo",),
}


def catalogue():
    pcbs, images = set(), []
    for name in sorted(glob.glob(os.path.join(UPDATES_DIR, "catalogue", "*.txt"))):
        with open(name) as f:
            for line in f:
                words = line.split("#", 1)[0].split()
                if len(words) == 2 and words[0] == "pcb":
                    pcbs.add(words[1].upper())
                elif len(words) >= 5:
                    images.append(words)
    return pcbs, images


def device_version(info, image_type):
    values = [info.get(f) for f in DEVICE_VERSION_FIELDS.get(image_type, ())]
    values = [int(v) for v in values if v is not None]
    return max(values) if values else None


def update_response(request):
    info = request.get("deviceInfo") or {}
    force = bool(request.get("force"))
    _, images = catalogue()
    device_type = str(info.get("p_DeviceType"))
    listed = [(i, w) for i, w in enumerate(images, 1) if w[1] == device_type]
    if not listed:
        return {"isValid": False, "statusCode": "NODEVICE", "updateImages": [],
                "friendlyMessage": "The device type %s is not known to the update server." % device_type}
    result = []
    for image_id, w in listed:
        image_type, version, file_path, file_name = w[0], int(w[2]), w[3], w[4]
        have = device_version(info, image_type)
        if not force and (have is None or version <= have):
            continue
        target_path = w[5] if len(w) > 5 else "/tmp/"
        target_name = w[6] if len(w) > 6 else file_name
        result.append({
            "id": image_id, "imageType": image_type, "version": version,
            "filePath": file_path, "fileName": file_name,
            "ftpHost": "127.0.0.1", "ftpUserName": FTP_USER, "ftpPassword": FTP_PASSWORD,
            "imageDescription": "%s %s" % (image_type, file_name), "imageTypeDisplayName": image_type,
            "targetFilePath": target_path, "targetFileName": target_name,
            "tempFileName": w[7] if len(w) > 7 else target_name,
            "fullTargetFilePath": target_path + target_name})
    message = "%d update image(s) available." % len(result) if result else "The device is up to date."
    return {"isValid": True, "statusCode": "OK", "friendlyMessage": message, "updateImages": result}


class Handler(BaseHTTPRequestHandler):
    def answer(self, code, value):
        body = json.dumps(value).encode()
        self.send_response(code)
        self.send_header("Content-Type", "application/json")
        self.send_header("Content-Length", str(len(body)))
        self.end_headers()
        self.wfile.write(body)

    def do_GET(self):
        url = urlparse(self.path)
        if url.path.rstrip("/") == "/pcbSerialIdRegistered":
            serial = parse_qs(url.query).get("pcbSerialId", [""])[0].upper()
            self.answer(200, serial in catalogue()[0])
        else:
            self.answer(200, "Extranet stand-in")

    def do_POST(self):
        if urlparse(self.path).path.rstrip("/") != "/updateRequest":
            return self.answer(404, {"status": "ERROR", "message": "unknown request " + self.path, "objects": []})
        try:
            request = json.loads(self.rfile.read(int(self.headers.get("Content-Length", 0))) or b"{}")
            self.answer(200, {"status": "SUCCESS", "message": "", "objects": [update_response(request)]})
        except (ValueError, TypeError, AttributeError) as e:
            self.answer(400, {"status": "ERROR", "message": "bad request: %s" % e, "objects": []})


ThreadingHTTPServer(("127.0.0.1", 8090), Handler).serve_forever()
