// Developer test page seite1.aspx: the two fields sent to the web service's test_cmd.
function TestButton() {
    $.post('/webservice.aspx', { cmd: 'test_cmd', val: $('#mc_1').val() + ' ' + $('#mc_2').val() }, function (r) {
        $('#ajContent').text(r.data);
    }, 'json');
}
