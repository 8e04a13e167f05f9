// The email viewer web part's script: shows the chosen mail in the reading pane.
var M2S_CurrentId = null;

function selectEmail(id, messageGuid, siteUrl, webUrl, libName, subject, senderName, sentOn, to, cc, attachments, totalHeight) {
    M2S_CurrentId = id;
    var rows = document.getElementsByClassName('emailRow');
    for (var i = 0; i < rows.length; i++) {
        rows[i].className = rows[i].id == id ? 'emailRow selected' : 'emailRow';
    }

    document.getElementById('M2S_ViewSubject').textContent = subject;
    document.getElementById('M2S_ViewSender').textContent = senderName;
    document.getElementById('M2S_ViewSentOn').textContent = sentOn;
    document.getElementById('M2S_ViewTo').textContent = to;
    document.getElementById('M2S_ViewCC').textContent = cc;
    document.getElementById('viewCCLabel').style.display = cc == '' ? 'none' : '';

    var webAbsUrl = new URL(webUrl, siteUrl).href.replace(/\/$/, '');
    var openMessage = document.getElementById('M2S_OpenMessage');
    openMessage.innerHTML = '';
    var messageLink = document.createElement('a');
    messageLink.href = webAbsUrl + '/' + libName + '/' + messageGuid + '.msg';
    messageLink.textContent = 'Open message';
    openMessage.appendChild(messageLink);

    // Each attachment comes as "url,icon,filename;".
    var attachmentsSpan = document.getElementById('M2S_Attachments');
    attachmentsSpan.innerHTML = '';
    var entries = attachments.split(';');
    for (var j = 0; j < entries.length; j++) {
        if (entries[j] == '') continue;
        var parts = entries[j].split(',');
        var link = document.createElement('a');
        link.href = parts[0];
        link.className = 'attachmentLink';
        var icon = document.createElement('img');
        icon.src = '/_layouts/images/' + parts[1];
        icon.alt = '';
        link.appendChild(icon);
        link.appendChild(document.createTextNode(parts.slice(2).join(',')));
        attachmentsSpan.appendChild(link);
    }

    var frame = document.getElementById('emailViewFrame');
    var header = document.getElementById('M2S_EmailHeader');
    frame.style.height = Math.max(parseInt(totalHeight, 10) - header.offsetHeight - 10, 50) + 'px';

    // The body is read from the library through the web's Lists service.
    var request = new XMLHttpRequest();
    request.open('POST', webAbsUrl + '/_vti_bin/Lists.asmx', true);
    request.setRequestHeader('Content-Type', 'text/xml; charset=utf-8');
    request.setRequestHeader('SOAPAction', 'http://schemas.microsoft.com/sharepoint/soap/GetListItems');
    request.onreadystatechange = function () {
        if (request.readyState != 4 || M2S_CurrentId != id) return;
        var body = '';
        var rows = request.responseXML ? request.responseXML.getElementsByTagNameNS('#RowsetSchema', 'row') : [];
        if (rows.length > 0 && rows[0].getAttribute('ows_M2S_Body') != null) body = rows[0].getAttribute('ows_M2S_Body');
        var doc = frame.contentWindow.document;
        doc.open();
        doc.write(body);
        doc.close();
    };
    request.send('<?xml version="1.0" encoding="utf-8"?>' +
        '<soap:Envelope xmlns:soap="http://schemas.xmlsoap.org/soap/envelope/"><soap:Body>' +
        '<GetListItems xmlns="http://schemas.microsoft.com/sharepoint/soap/">' +
        '<listName>' + libName + '</listName>' +
        '<query><Query><Where><Eq><FieldRef Name="ID"/><Value Type="Counter">' + id + '</Value></Eq></Where></Query></query>' +
        '<viewFields><ViewFields><FieldRef Name="M2S_Body"/></ViewFields></viewFields>' +
        '</GetListItems></soap:Body></soap:Envelope>');
}
