// Developer test page seite_prot2.aspx: the protocol table of the test database as a grid.
$(document).ready(function () {
    xrmgrid.Load('jqxgrid1', { cmd: 'get_prot_grid' });
});
